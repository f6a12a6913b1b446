namespace RecallableRouting
{
    /// <summary>
    /// A route as PatchRoute.FromRoute reads it: the destination's id, index and name and the
    /// source's id, name and type. Written from its caller; no file of the first commit held it.
    /// </summary>
    public interface IRoute
    {
        string DestinationId { get; }
        string DestinationIndex { get; }
        string DestinationName { get; }
        string SourceId { get; }
        string SourceName { get; }
        string SourceType { get; }
    }
}
