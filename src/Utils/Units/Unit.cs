namespace Assets.Scripts.Utils.Units
{
    /// <summary>
    /// Units of energy.
    /// </summary>
    public enum Unit
    {
        Joule,
        Kilojoule
    }

    /// <summary>
    /// Conversions between the units of Unit.
    /// </summary>
    public static class UnitConversions
    {
        /// <summary>
        /// Converts an amount of energy, e.g. 720000 J is 720 kJ.
        /// </summary>
        public static double ConvertEnergy(this double value, Unit from, Unit to)
        {
            return value * JoulesPer(from) / JoulesPer(to);
        }

        private static double JoulesPer(Unit unit)
        {
            return unit == Unit.Kilojoule ? 1000 : 1;
        }
    }
}
