/*
 * Tutorial step that points the arrow at one board cell and limits which cells the player can use
 * while it runs. StartTutorial saves every cell's action property into cellProperty in row-major
 * order, sets all of them to None, and then re-enables only activeCells for the tutorial's target.
 * EndTutorial puts the saved values back by index, so the board must have the same width and
 * height as when StartTutorial ran. SetArrowPosition places the arrow beside arrowTargetCell.
 * ShowFadedElements toggles the fade mask on dontFadeCells.
 */
using UnityEngine;
using Match3;

[System.Serializable]
public class TutorialTargetCell : TutorialBase {

    public int levelTarget = -1;

    public Vector2 arrowTargetCell;

    /// <summary>
    /// Cell coordinates use x as column and y as row, and are truncated to int before the bounds
    /// check.
    /// </summary>
    public Vector2[] activeCells;

    public Vector2[] dontFadeCells;

    /// <summary>
    /// Snapshot of each cell and its action property, filled by StartTutorial and emptied by
    /// EndTutorial; entry order is row by row, so a cell's index is row * Level.width + col.
    /// </summary>
    private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<LevelCell, LevelCell.ActionProperty>> cellProperty = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<LevelCell, LevelCell.ActionProperty>>();

    private Level.LevelState prevLevelState;

    public override void SetArrowPosition(GameObject arrow) {
        if (!IsValidCell((int)arrowTargetCell.x, (int)arrowTargetCell.y)) {
            Debug.Log("[Tutorial] " + id + " Wrong cell target: " + arrowTargetCell);
            return;
        }

        LevelCell cell = Level.instance.cells[(int)arrowTargetCell.x, (int)arrowTargetCell.y];

        float lWidth = 0;
        float lHeight = 0;
        Vector2 cellSize = Vector2.zero;
        // Keeps the largest half-extent over all of the cell's sprites, so the arrow clears the
        // biggest sprite on each axis.
        for (int i = 0; i < cell._sprites.Length; i++) {
            lWidth = cell._sprites[i].bounds.extents.x;
            lHeight = cell._sprites[i].bounds.extents.y;

            if (lWidth > cellSize.x) {
                cellSize.x = lWidth;
            }
            if (lHeight > cellSize.y) {
                cellSize.y = lHeight;
            }
        }

        Vector3[] lCorners = new Vector3[4];
        RectTransform rt = arrow.GetComponent<RectTransform>();
        rt.GetWorldCorners(lCorners);

        // lHeight now holds the arrow's world height; lWidth is not read after this.
        lWidth = lCorners[2].x - lCorners[0].x;
        lHeight = lCorners[2].y - lCorners[0].y;

        Vector3 lPosition = cell._transform.position;
        Vector3 lRotation = arrow.transform.localRotation.eulerAngles;
        switch (arrowAlignment) {
            case TutorialArrowAlignment.Left:
                // The arrow is moved by its height on every side because it is rotated to face the
                // cell. For example, with cell extent 0.5 and arrow height 0.4, Left gives x -=
                // 0.5 + 0.2 = 0.7.
                lPosition.x -= cellSize.x + lHeight / 2;
                lRotation.z += 90;
                break;
            case TutorialArrowAlignment.Right:
                lPosition.x += cellSize.x + lHeight / 2;
                lRotation.z -= 90;
                break;
            case TutorialArrowAlignment.Bottom:
                lPosition.y -= cellSize.y + lHeight / 2;
                lRotation.z += 180;
                break;
            case TutorialArrowAlignment.Top:
                lPosition.y += cellSize.y + lHeight / 2;
                break;
        }

        arrow.transform.position = lPosition;
        // Sets z to zero in the parent's local space, so the arrow stays in its canvas plane
        // whatever depth the cell has.
        lPosition = arrow.transform.localPosition;
        lPosition.z = 0;
        arrow.transform.localPosition = lPosition;

        arrow.transform.eulerAngles = lRotation;
    }

    public override void ShowFadedElements(bool show) {
        for (int i = 0; i < dontFadeCells.Length; i++) {
            if (!IsValidCell((int)dontFadeCells[i].x, (int)dontFadeCells[i].y)) {
                continue;
            }

            LevelCell cell = Level.instance.cells[(int)dontFadeCells[i].x, (int)dontFadeCells[i].y];

            if (cell == null) {
                Debug.LogWarning("Cell is null: " + dontFadeCells[i]);
                continue;
            }

            for (int idx = 0; idx < cell.transform.childCount; idx++) {
                Transform child = cell.transform.GetChild(idx);
                // Only the first child tagged FadeMask is toggled.
                if (child.CompareTag("FadeMask")) {
                    child.gameObject.SetActive(show);
                    break;
                }
            }
        }
    }

    public override void StartTutorial() {
        // Every grid slot adds one entry, and empty slots get a null placeholder, so indices stay
        // aligned with the grid for EndTutorial.
        for (int row = 0; row < Level.height; row++) {
            for (int col = 0; col < Level.width; col++) {
                LevelCell cell = Level.instance.cells[col, row];
                if (cell != null) {
                    cellProperty.Add(new System.Collections.Generic.KeyValuePair<LevelCell, LevelCell.ActionProperty>(cell, cell.CellActionProperty));
                    cell.CellActionProperty = LevelCell.ActionProperty.None;
                }
                else {
                    cellProperty.Add(new System.Collections.Generic.KeyValuePair<LevelCell, LevelCell.ActionProperty>(null, LevelCell.ActionProperty.None));
                }
            }
        }

        for (int i = 0; i < activeCells.Length; i++) {
            if (!IsValidCell((int)activeCells[i].x, (int)activeCells[i].y)) {
                continue;
            }

            LevelCell cell = Level.instance.cells[(int)activeCells[i].x, (int)activeCells[i].y];

            if (cell != null) {
                // Targets other than DoubleTouch and Swap leave the active cell at None but still
                // play its highlight animation.
                if (target == TutorialTarget.DoubleTouch) {
                    cell.CellActionProperty = LevelCell.ActionProperty.CanBeClicked;
                }
                else if (target == TutorialTarget.Swap) {
                    cell.CellActionProperty = LevelCell.ActionProperty.CanBeMoved;
                }

                if (cell.levelObject != null) {
                    cell.levelObject.PlayAnimation("can_be_matched", 0f);
                }
            }
        }
    }

    public override void EndTutorial(bool completed = false) {
        base.EndTutorial(completed);

        // Nothing was saved, for example when the tutorial never started, so there is nothing to
        // restore.
        if (cellProperty.Count == 0) {
            return;
        }

        int idx = 0;
        for (int row = 0; row < Level.height; row++) {
            for (int col = 0; col < Level.width; col++) {
                // Rebuilds the row-major index, for example width 8, row 2, col 3 gives 19.
                idx = row * Level.width + col;

                if (cellProperty[idx].Key != null) {
                    cellProperty[idx].Key.CellActionProperty = cellProperty[idx].Value;
                }
            }
        }
        cellProperty.Clear();
    }

    /// <summary>
    /// Range is 0 to width - 1 and 0 to height - 1; out-of-range coordinates are skipped or logged
    /// by the callers.
    /// </summary>
    private bool IsValidCell(int x, int y) {
        return x >= 0 && x < Level.width
            && y >= 0 && y < Level.height;
    }
}
