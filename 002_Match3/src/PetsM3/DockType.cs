namespace PetsM3
{
    /// <summary>
    /// Where an item stands: on the floor, on a wall or on top of another item.
    /// </summary>
    public enum DockType
    {
        Floor,
        Wall,
        Table
    }
}
