/*
 * Plays a fly effect from a board cell to the centre of the super bonus progress bar, and adds
 * superBonusAdd to level.superBonusValue only when the effect lands. Process reports completion
 * once the effect's callback has cleared _effect.
 */
using UnityEngine;

namespace Match3
{
    public class AddSuperBonusLevelAction : ILevelAction
    {
        FlyEffect _effect;
        public AddSuperBonusLevelAction(Level level, LevelCell cell, float superBonusAdd)
        {
            Vector3[] corners = new Vector3[4];
            level.superBonusProgress.GetComponentInChildren<RectTransform>().GetWorldCorners(corners);
            Vector3 targetPos = (corners[0] + corners[2]) * 0.5f;
            _effect = FlyEffect.CreateFlyEffect(Resources.Load<GameObject>("Effects/AddSuperBonusFlyEffect"), cell._transform.position, targetPos, () =>
            {
                _effect = null;
                level.superBonusValue += superBonusAdd;
            });
        }

        public bool Process()
        {
            return _effect == null;
        }
    }
}
