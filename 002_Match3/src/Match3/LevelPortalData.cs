namespace Match3
{
    /// <summary>
    /// A portal: pieces that reach cell (fromX, fromY) come out above cell (toX, toY).
    /// </summary>
    public class LevelPortalData
    {
        public int fromX;
        public int fromY;
        public int toX;
        public int toY;
    }
}
