/*
 * Holds per-cell working data for one round of match handling, kept in level.cellsActions under
 * the same x and y as level.cells. The Mark methods set flags and raise level.processCellActions
 * so the level knows there is work. A match also spreads nearMatch to the four side neighbours.
 */
using UnityEngine;

namespace Match3
{
    internal class LevelCellActionInfo
    {
        internal readonly Level level;
        internal readonly int x;
        internal readonly int y;
        internal readonly bool cellExists;
        internal bool match;
        internal bool nearMatch;
        internal bool hit;
        internal bool createBonus;
        internal int bonusId;
        internal float distanceToHitOrigin;
        internal float distanceToMatchOrigin;
        internal float lockTime;

        internal LevelCellActionInfo(Level level, int x, int y, bool cellExists)
        {
            this.level = level;
            this.x = x;
            this.y = y;
            this.cellExists = cellExists;
        }

        /// <summary>
        /// The distance overwrites any earlier value. Neighbours are flagged only when the cell
        /// exists and has no locker, and IsValidCoords skips neighbours off the board.
        /// </summary>
        internal void MarkMatched(float distanceToOrigin = 0)
        {
            level.processCellActions = true;
            match = true;
            distanceToMatchOrigin = distanceToOrigin;
            if (cellExists && !level.cells[x, y].hasLocker)
            {
                if (Level.IsValidCoords(x + 1, y))
                {
                    level.cellsActions[x + 1, y].MarkNearMatched();
                }
                if (Level.IsValidCoords(x - 1, y))
                {
                    level.cellsActions[x - 1, y].MarkNearMatched();
                }
                if (Level.IsValidCoords(x, y + 1))
                {
                    level.cellsActions[x, y + 1].MarkNearMatched();
                }
                if (Level.IsValidCoords(x, y - 1))
                {
                    level.cellsActions[x, y - 1].MarkNearMatched();
                }
            }
        }

        private void MarkNearMatched()
        {
            nearMatch = true;
        }

        /// <summary>
        /// Keeps the largest distance seen, so hits at 0.3 and then 0.2 leave 0.3.
        /// </summary>
        internal void MarkHited(float distanceToOrigin = 0)
        {
            level.processCellActions = true;
            hit = true;
            if (distanceToHitOrigin < distanceToOrigin)
            {
                distanceToHitOrigin = distanceToOrigin;
            }
        }

        internal void CreateBonus(int bonusId)
        {
            createBonus = true;
            this.bonusId = bonusId;
        }

        /// <summary>
        /// Resets the four flags only; the distances, bonusId and lockTime keep their values.
        /// </summary>
        internal void Clear()
        {
            match = false;
            nearMatch = false;
            hit = false;
            createBonus = false;
        }
    }
}
