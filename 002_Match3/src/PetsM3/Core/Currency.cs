namespace PetsM3.Core
{
    /// <summary>
    /// Silver is GameData.silverMoney, gold the crystals (GameData.goldMoney).
    /// </summary>
    public enum Currency
    {
        Silver,
        Gold
    }
}
