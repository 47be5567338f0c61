namespace Assets.Scripts.UI.NearbyList
{
    /// <summary>
    /// A row of the nearby list that shows one rider.
    /// </summary>
    public interface IRiderItem
    {
        /// <summary>
        /// The rider's distance on the route; rows are sorted by it.
        /// </summary>
        float RouteDistance { get; }
    }
}
