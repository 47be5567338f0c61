using System.Globalization;

namespace Assets.Scripts.Utils.Formatters
{
    public enum DecimalPlacesFormat
    {
        /// <summary>Always the given number of decimals, e.g. 5 with 1 decimal is "5.0".</summary>
        Fixed
    }

    /// <summary>
    /// Formats numbers for display.
    /// </summary>
    public static class UnitFormatter
    {
        /// <summary>
        /// The value rounded to the decimals, with a "." separator.
        /// </summary>
        public static string FormatValue(double value, int decimals, DecimalPlacesFormat format)
        {
            return value.ToString("F" + decimals, CultureInfo.InvariantCulture);
        }
    }
}
