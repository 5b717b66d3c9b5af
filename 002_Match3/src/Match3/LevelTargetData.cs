namespace Match3
{
    /// <summary>
    /// A goal of the level: collect count pieces of levelObjectId (Gems) or deliver count food.
    /// </summary>
    public class LevelTargetData
    {
        public LevelTargetType type;
        public int levelObjectId;
        public int count;
    }
}
