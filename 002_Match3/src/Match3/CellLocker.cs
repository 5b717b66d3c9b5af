using System.Linq;
using UnityEngine;

namespace Match3
{
    /// <summary>
    /// A locker on a board cell, as its first or second layer. When it breaks the cell loses it,
    /// and a replaceTo locker, if any, takes the same layer.
    /// </summary>
    public class CellLocker : Locker
    {
        LevelCell _cell;

        public void Init(LevelCell cell)
        {
            _cell = cell;
        }

        protected override void DestroyLocker(bool effect)
        {
            // A fan may have moved the locker since Init: its cell is the one that holds it now.
            _cell = Level.instance.cells.Cast<LevelCell>().FirstOrDefault(c => c && (c.firstLocker == this || c.secondLocker == this)) ?? _cell;
            CellLocker a = null;
            if (replaceTo)
            {
                a = Instantiate(replaceTo, transform.position, Quaternion.identity).GetComponent<CellLocker>();
                a.Init(_cell);
            }
            if (_cell.firstLocker == this)
            {
                _cell.firstLocker = a;
            }
            if (_cell.secondLocker == this)
            {
                _cell.secondLocker = a;
            }
            base.DestroyLocker(effect);
        }
    }
}
