/*
 * Swaps the pieces of two cells as a level action, then decides whether to keep the swap or undo
 * it. CreateChangeWithAction moves the objects between the cells at once and links them to the
 * action. OnStay, taking an arriving object, switches the action to Staying, resolves a double
 * super bonus and asks the level to recheck matches. Process then waits one more call before
 * CompleteAction either counts a step or starts the reverse swap.
 */
using UnityEngine;

namespace Match3
{
    internal class ChangeItemLevelAction : ILevelAction
    {
        enum State
        {
            WaitingStay,
            Staying
        }

        internal LevelCell fromCell;

        internal LevelCell toCell;

        internal LevelObject fromCellLO;

        internal LevelObject toCellLO;

        /// <summary>
        /// Captured at creation, so later checks can tell a cell that started empty from one whose
        /// object reference now tests false.
        /// </summary>
        internal bool fromCellLOExists;

        internal bool toCellLOExists;

        int _countStay;

        State _state;

        internal int fromMatchId;

        internal int toMatchId;

        /// <summary>
        /// Shows the two objects' states, leaving a side blank when the object was missing at
        /// creation or no longer tests true.
        /// </summary>
        public override string ToString()
        {
            return (fromCellLOExists && fromCellLO ? fromCellLO.State + string.Empty : string.Empty) + " => " + (toCellLOExists && toCellLO ? toCellLO.State + string.Empty : string.Empty);
        }

        /// <summary>
        /// Keeps idleTime at zero while the swap runs. In WaitingStay it only returns false. After
        /// OnStay, the first call raises _countStay to 1, and the second call completes the action
        /// and returns true.
        /// </summary>
        public bool Process()
        {
            Level.instance.idleTime = 0;
            switch (_state)
            {
                case State.WaitingStay:
                    {
                        break;
                    }

                case State.Staying:
                    {
                        if (_countStay < 1)
                        {
                            _countStay++;
                        }
                        else
                        {
                            CompleteAction();
                            return true;
                        }
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// The pieces are swapped back (ChangingOut) in two cases: toCell started empty and the
        /// moved object is stay-and-waiting, or the moved object and any object it was swapped with
        /// are still present and not destroying. Otherwise any object parked in ChangingStay
        /// returns to Idle and the level counts a step.
        /// </summary>
        void CompleteAction()
        {
            if (!toCellLOExists && fromCellLO != null && fromCellLO.IsStayAndWaiting)
            {
                CreateChangeWithAction(toCell, fromCell, LevelObject.LevelObjectState.ChangingOut);
            }
            else if (fromCellLO == null || fromCellLO.State == LevelObject.LevelObjectState.Destroying || (toCellLOExists && (toCellLO == null || toCellLO.State == LevelObject.LevelObjectState.Destroying)))
            {
                if (fromCellLO != null && fromCellLO.State == LevelObject.LevelObjectState.ChangingStay)
                {
                    fromCellLO.SetState(LevelObject.LevelObjectState.Idle);
                }
                if (toCellLO != null && toCellLO.State == LevelObject.LevelObjectState.ChangingStay)
                {
                    toCellLO.SetState(LevelObject.LevelObjectState.Idle);
                }
                Level.instance.AddStep();
            }
            else
            {
                CreateChangeWithAction(toCell, fromCell, LevelObject.LevelObjectState.ChangingOut);
            }
        }

        /// <summary>
        /// Swaps the cells' levelObject references at once; each moved object gets previousCell set
        /// to where it was and cell set to where it goes. fromCell must hold an object, because
        /// fromCellLO is dereferenced without a check. toCell may be empty, in which case fromCell
        /// is left empty.
        /// </summary>
        internal static ChangeItemLevelAction CreateChangeWithAction(LevelCell fromCell, LevelCell toCell, LevelObject.LevelObjectState state = LevelObject.LevelObjectState.ChangingIn)
        {
            Level.instance.PlaySound(Level.instance.levelAudios.change, 1);
            ChangeItemLevelAction action = new ChangeItemLevelAction();
            action.fromCell = fromCell;
            action.toCell = toCell;
            action.fromCellLO = fromCell.levelObject;
            action.fromMatchId = fromCell.levelObject ? fromCell.levelObject.matchId : -1;
            action.toCellLO = toCell.levelObject;
            action.toMatchId = toCell.levelObject ? toCell.levelObject.matchId : -1;
            action.fromCellLOExists = action.fromCellLO != null;
            action.toCellLOExists = action.toCellLO != null;
            if (action.toCellLO != null)
            {
                action.toCellLO.previousCell = toCell;
                action.toCellLO.cell = fromCell;
                fromCell.levelObject = action.toCellLO;
                action.toCellLO.SetState(state);
            }
            else
            {
                fromCell.levelObject = action.toCellLO;
            }
            action.fromCellLO.previousCell = fromCell;
            action.fromCellLO.cell = toCell;
            toCell.levelObject = action.fromCellLO;
            action.fromCellLO.SetState(state);
            // Only a forward swap links the objects back to this action; reverse swaps built with
            // ChangingOut stay unlinked.
            if (state == LevelObject.LevelObjectState.ChangingIn)
            {
                action.fromCellLO.action = action;
                if (action.toCellLO)
                {
                    action.toCellLO.action = action;
                }
            }
            return action;
        }

        /// <summary>
        /// Runs once, because later calls return at once. When one side's object is
        /// stay-and-waiting or destroying, the other side's object, if ChangingIn or Idle, is
        /// parked in ChangingStay until CompleteAction.
        /// </summary>
        public void OnStay(LevelObject levelObject)
        {
            if (_state == State.Staying)
            {
                return;
            }
            _state = State.Staying;
            if (fromCellLO)
            {
                if (fromCellLO.IsStayAndWaiting || fromCellLO.State == LevelObject.LevelObjectState.Destroying)
                {
                    if (toCellLO)
                    {
                        if (toCellLO.State == LevelObject.LevelObjectState.ChangingIn || toCellLO.State == LevelObject.LevelObjectState.Idle)
                        {
                            toCellLO.SetState(LevelObject.LevelObjectState.ChangingStay);
                        }
                    }
                }
            }
            if (toCellLO)
            {
                if (toCellLO.IsStayAndWaiting || toCellLO.State == LevelObject.LevelObjectState.Destroying)
                {
                    if (fromCellLO)
                    {
                        if (fromCellLO.State == LevelObject.LevelObjectState.ChangingIn || fromCellLO.State == LevelObject.LevelObjectState.Idle)
                        {
                            fromCellLO.SetState(LevelObject.LevelObjectState.ChangingStay);
                        }
                    }
                }
            }
            // Two super bonuses swapped together hit every cell that has an object, no first
            // locker and a piece that is not busy.
            if (isDoubleSuperBonus)
            {
                Level level = Level.instance;
                Level.stats.super_bonuses_double_exploded++;
                for (int i = 0; i < Level.width; i++)
                {
                    for (int j = 0; j < Level.height; j++)
                    {
                        LevelCell cell = level.cells[i, j];
                        if (cell && cell.levelObject && !cell.firstLocker && !cell.levelObject.IsBusy)
                        {
                            // Hits spread out from the cell where the swap landed.
                            float distance = new Vector2(i - toCell.x, j - toCell.y).magnitude;
                            // The delay is 0.1 per grid unit: a cell 3 columns and 4 rows from
                            // toCell is 5 away and is hit after 0.5.
                            cell.OnHit(distance * 0.1f);
                        }
                    }
                }
            }
            Level.instance._updateMatches = true;
        }

        /// <summary>
        /// True only while both swapped objects still test true and are both SuperBonus.
        /// </summary>
        internal bool isDoubleSuperBonus
        {
            get
            {
                return fromCellLO && toCellLO && fromCellLO is SuperBonus && toCellLO is SuperBonus;
            }
        }
    }
}
