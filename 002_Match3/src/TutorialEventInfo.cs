/// <summary>
/// Payload of the "TutorialEvent" event: the tutorial to show.
/// </summary>
public class TutorialEventInfo
{
    public TutorialID id;
}

/// <summary>
/// A "TutorialEvent" payload for a cell tutorial: the arrow points at targetObject's cell.
/// </summary>
public class TutorialEventCellInfo : TutorialEventInfo
{
    public Match3.LevelObject targetObject;
}
