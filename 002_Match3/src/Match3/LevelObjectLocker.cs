/*
 * A locker bound to one level object. When destroyed, it unbinds from the object, and if replaceTo
 * is set, a new locker from that prefab is bound to the same object.
 */
using UnityEngine;

namespace Match3
{
    public class LevelObjectLocker : Locker
    {
        LevelObject _levelObject;

        public void Init(LevelObject levelObject)
        {
            _levelObject = levelObject;
        }

        protected override void DestroyLocker(bool effect)
        {
            // The reference is cleared first, so the object is left without a locker unless
            // replaceTo supplies one.
            _levelObject.locker = null;
            if (replaceTo)
            {
                GameObject newLockerGO = GameObject.Instantiate(replaceTo, transform.position, Quaternion.identity);
                _levelObject.locker = newLockerGO.GetComponent<LevelObjectLocker>();
                _levelObject.locker.Init(_levelObject);
            }
            _levelObject = null;
            base.DestroyLocker(effect);
        }
    }
}
