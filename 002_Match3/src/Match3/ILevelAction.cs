namespace Match3
{
    /// <summary>
    /// A job that runs over several frames: the level calls Process each frame until it returns
    /// true.
    /// </summary>
    public interface ILevelAction
    {
        bool Process();
    }
}
