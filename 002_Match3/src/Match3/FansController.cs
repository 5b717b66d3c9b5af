using System.Collections.Generic;
using UnityEngine;
using Match3;

/// <summary>
/// Keeps the board's fans, the canvas that shows their step labels, and the cells taken by a
/// running rotation.
/// </summary>
public class FansController : MonoBehaviour
{
    public static FansController instance;

    public Canvas canvas;
    public List<FanLevelObject> fans = new List<FanLevelObject>();

    readonly List<LevelCell> _lockedCells = new List<LevelCell>();

    void Awake()
    {
        instance = this;
    }

    public Canvas GetCanvas()
    {
        return canvas;
    }

    /// <summary>
    /// Refuses a cell already taken by another fan, or one holding a fan.
    /// </summary>
    public bool LockCell(LevelCell cell)
    {
        if (_lockedCells.Contains(cell) || cell.levelObject is FanLevelObject)
        {
            return false;
        }
        _lockedCells.Add(cell);
        return true;
    }

    public void UnlockCell(LevelCell cell)
    {
        _lockedCells.Remove(cell);
    }
}
