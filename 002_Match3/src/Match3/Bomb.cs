/*
 * A bomb piece that explodes when hit by something other than a match, when clicked, or when it
 * reaches ChangingStay at the end of a swap. Boom marks the bomb's own cell hit before scanning a
 * radius of power, so a neighbouring bomb that chains back into it returns at once. Every valid
 * cell in range is marked hit, with its distance as the value. Other ready bombs in range explode
 * recursively.
 */
using UnityEngine;

namespace Match3
{
    public class Bomb : Bonus
    {
        public GameObject boomEffect;
        public AudioClip boomEffectClip;
        public float boomEffectScale = 1.0f;

        public float power = 1.5f;

        /// <summary>
        /// A match is ignored here; the base class handles it. On any other hit, a replaceTo above
        /// zero picks a level object to create in the cell before the bomb starts destroying. The
        /// cell is then locked for the given delay.
        /// </summary>
        protected override void OnLevelObjectHit(bool isMatch, float delay)
        {
            base.OnLevelObjectHit(isMatch, delay);
            if (isMatch)
            {
                return;
            }
            if (replaceTo > 0)
            {
                // The replacement is created before SetState(Destroying). That state only clears
                // cell.levelObject while it still refers to this bomb.
                var boosterLO = cell.CreateLevelObject(level.levelObjects[replaceTo].gameObject, false);
                boosterLO.PlayAnimation("appear_instantiate");
            }
            SetState(LevelObjectState.Destroying);
            cell.lockTimer = delay;
        }

        public void Boom()
        {
            // A bomb that is not bound to a cell does nothing.
            if (!cell)
            {
                return;
            }
            LevelCellActionInfo info = level.cellsActions[cell.x, cell.y];
            // The hit flag stops a second explosion once this cell has been marked hit.
            if (!info.hit)
            {
                if (!level.levelCompleted)
                {
                    // Explosions are only counted in the stats while the level is still in
                    // progress.
                    Level.stats.bonuses_exploded++;
                }
                level.AddSuperBonusValue(superBonusAdd, cell);
                info.MarkHited(0.25f);
                // Scans a square of ceil(power) around the bomb, then keeps cells within a circle
                // of radius power; power 1.5 gives the 8 nearest cells but not cells two steps
                // away.
                int intPower = Mathf.CeilToInt(power);
                for (int x = cell.x - intPower; x <= cell.x + intPower; x++)
                {
                    for (int y = cell.y - intPower; y <= cell.y + intPower; y++)
                    {
                        if (!Level.IsValidCoords(x, y) || (x == cell.x && y == cell.y))
                        {
                            continue;
                        }
                        float len = Mathf.Sqrt((cell.x - x) * (cell.x - x) + (cell.y - y) * (cell.y - y));
                        if (len > power)
                        {
                            continue;
                        }
                        LevelCell cl = level.cells[x, y];
                        // A neighbour only chains if it is a Bomb, has no locker, its cell is
                        // unlocked, and it is Idle or ChangingStay.
                        if (cl && !cl.hasLockerOrLockedByTime && cl.levelObject && !cl.levelObject.locker && !cl.levelObject.IsBusy && (cl.levelObject as Bomb) != null)
                        {
                            (cl.levelObject as Bomb).Boom();
                        }
                        // Each cell is marked with its distance, so the value grows with distance
                        // from the blast; 1.0 for side neighbours and about 1.41 for diagonals.
                        level.cellsActions[x, y].MarkHited(len);
                    }
                }
                if (boomEffect)
                {
                    GameObject effect = GameObject.Instantiate(boomEffect, _transform.position, Quaternion.identity);
                    effect.transform.localScale = new Vector3(boomEffectScale, boomEffectScale);
                }
                if (boomEffectClip)
                {
                    level.PlaySound(boomEffectClip, 1.0f);
                }
            }
        }

        /// <summary>
        /// The bomb always explodes on click and always reports the click as handled.
        /// </summary>
        public override bool OnClick()
        {
            Boom();
            if (TutorialControllerBase.Active)
            {
                SimpleEvents.Raise("OnBombClick", null);
            }
            return true;
        }

        public override void Reset()
        {
            base.Reset();
        }

        protected override void OnStateChange(LevelObjectState newState, LevelObjectState oldState)
        {
            base.OnStateChange(newState, oldState);
            // Entering ChangingStay means a swap has just finished moving this bomb into its new
            // cell, and that triggers the explosion.
            if (newState == LevelObjectState.ChangingStay)
            {
                Boom();
            }
        }
    }
}
