/// <summary>
/// Inclusive int range for BelroRel.Rnd.
/// </summary>
[System.Serializable]
public class MinMaxIntValue
{
    public int min;
    public int max;
}

/// <summary>
/// Float range for BelroRel.Rnd.
/// </summary>
[System.Serializable]
public class MinMaxFloatValue
{
    public float min;
    public float max;
}
