namespace Assets.Scripts.Trainings
{
    /// <summary>
    /// Where a route's video comes from: none, an http(s) stream or a downloaded file.
    /// </summary>
    public enum VideoSource { None, Stream, Download }
}
