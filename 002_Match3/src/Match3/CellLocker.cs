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
            CellLocker replacement = null;
            if (replaceTo)
            {
                replacement = Instantiate(replaceTo, transform.position, Quaternion.identity).GetComponent<CellLocker>();
                replacement.Init(_cell);
            }
            if (_cell.firstLocker == this)
            {
                _cell.firstLocker = replacement;
            }
            if (_cell.secondLocker == this)
            {
                _cell.secondLocker = replacement;
            }
            base.DestroyLocker(effect);
        }
    }
}
