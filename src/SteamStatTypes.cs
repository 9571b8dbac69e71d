/// <summary>
/// How a stat's value is kept: a whole count, a float, or an average rate (numerator over
/// denominator).
/// </summary>
public enum SteamStatTypes
{
    INT,
    FLOAT,
    AVGRATE
}
