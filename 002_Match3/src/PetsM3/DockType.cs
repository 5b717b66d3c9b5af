namespace PetsM3
{
    /// <summary>
    /// Where an item stands (ItemData.dockType, DockBehaviour.dockType); no code reads a value.
    /// </summary>
    public enum DockType
    {
    }
}
