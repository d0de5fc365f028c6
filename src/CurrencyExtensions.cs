using System.Globalization;

/// <summary>
/// Amounts as thousands-separated text, e.g. 1234 gives "1,234".
/// </summary>
public static class CurrencyExtensions
{
    public static string ToCurrencyString(this long value)
    {
        return value.ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Keeps up to two decimals, e.g. 1234.5 gives "1,234.5".
    /// </summary>
    public static string ToCurrencyString(this double value)
    {
        return value.ToString("#,0.##", CultureInfo.InvariantCulture);
    }
}
