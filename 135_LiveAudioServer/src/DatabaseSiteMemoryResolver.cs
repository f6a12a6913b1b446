namespace LiveAudioServer
{
    /// <summary>
    /// The dual-domain usage function sets: each is exported under this type, and the bootstrap's
    /// <see cref="ServerInitComponentsLoader"/> imports them all, which creates their functions.
    /// </summary>
    internal abstract class DatabaseSiteMemoryResolver
    {
    }
}
