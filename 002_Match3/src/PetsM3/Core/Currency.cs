namespace PetsM3.Core
{
    /// <summary>
    /// The currency of Item.cost; no code reads a value (GameData charges every item in silver).
    /// </summary>
    public enum Currency
    {
    }
}
