namespace Match3
{
    /// <summary>
    /// Goals stored in the level data. Plates and gift boxes are goals by their presence on the
    /// board.
    /// </summary>
    public enum LevelTargetType
    {
        Gems,
        Food
    }
}
