/// <summary>
/// Small helpers for texts.
/// </summary>
public static class Extenders
{
    /// <summary>
    /// Picks the Russian word form for a count: 1 уровень (nominative), 2 уровня (singular
    /// genitive), 5 уровней (plural genitive); 11 to 14 take the plural.
    /// </summary>
    public static string Decline(int number, string nominative, string singular, string plural)
    {
        int n = System.Math.Abs(number) % 100;
        if (n >= 11 && n <= 14)
        {
            return plural;
        }

        switch (n % 10)
        {
            case 1:
                return nominative;
            case 2:
            case 3:
            case 4:
                return singular;
            default:
                return plural;
        }
    }
}
