namespace Match3
{
    /// <summary>
    /// Base of the bonus pieces. An exploding bonus adds superBonusAdd to the super-bonus meter.
    /// </summary>
    public class Bonus : LevelObject
    {
        public float superBonusAdd = 0.25f;
    }
}
