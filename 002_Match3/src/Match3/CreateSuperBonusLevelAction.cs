/*
 * Flies a super bonus effect from the centre of the progress bar to the cell chosen by
 * level.GetCellForBonus. On landing it replaces that cell's content with the super bonus object
 * and plays its appear animation. The target cell stays locked by time for the whole flight,
 * because every Process call resets lockTimer to 0.25. Process finishes once the landing callback
 * has cleared effect.
 */
using UnityEngine;

namespace Match3
{
    public class CreateSuperBonusLevelAction : ILevelAction
    {
        LevelCell cell;
        Level level;
        FlyEffect effect;

        public CreateSuperBonusLevelAction(Level level)
        {
            this.level = level;
            Vector3[] corners = new Vector3[4];
            level.superBonusProgress.GetComponentInChildren<RectTransform>().GetWorldCorners(corners);
            Vector3 startPos = (corners[0] + corners[2]) * 0.5f;
            cell = level.GetCellForBonus();
            effect = FlyEffect.CreateFlyEffect(Resources.Load<GameObject>("Effects/SuperBonusFlyEffect"), startPos, cell._transform.position, () =>
            {
                cell.lockTimer = 0.25f;
                effect = null;
                if (cell.levelObject)
                {
                    cell.levelObject.SetState(LevelObject.LevelObjectState.Destroying);
                }
                // The super bonus prefab, passed with createFromCellData false.
                cell.CreateLevelObject(level.levelObjects[Level.superBonusId].gameObject, false);
                cell.levelObject.PlayAnimation("appear_instantiate");
            });
            // The creation is counted in stats only while the level is not yet completed.
            if (!level.levelCompleted)
            {
                Level.stats.super_bonuses_created++;
            }
        }

        public bool Process()
        {
            if (effect)
            {
                cell.lockTimer = 0.25f;
            }
            return effect == null;
        }
    }
}
