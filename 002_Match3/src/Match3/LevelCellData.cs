namespace Match3
{
    /// <summary>
    /// Stored content of one cell. levelObjectId 0 is a random gem, a positive id that level
    /// object and a negative id no piece; a locker id of -1 means no locker.
    /// </summary>
    public class LevelCellData
    {
        public int levelObjectId;
        public int levelObjectBlockerId = -1;
        public int firstLockerId = -1;
        public int secondLockerId = -1;
        public int countPlates;
        public bool isSpawner;
    }
}
