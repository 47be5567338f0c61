namespace Assets.Scripts.Utils.Units
{
    /// <summary>
    /// Metric shows km, km/h and m; Imperial shows mi, mph and ft.
    /// </summary>
    public enum UnitSystem
    {
        Metric,
        Imperial
    }
}
