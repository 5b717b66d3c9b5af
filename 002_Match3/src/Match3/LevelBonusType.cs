/// <summary>
/// Bonuses the player buys for levels: bombs, a super bonus, or both with dynamites, placed on
/// the board at the start, and the hammer used during play.
/// </summary>
public enum LevelBonusType
{
    Bombs,
    SuperBonus,
    SuperBonusAndDynamytes,
    Hammer
}
