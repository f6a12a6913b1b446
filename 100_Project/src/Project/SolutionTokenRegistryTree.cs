namespace Project
{
    /// <summary>
    /// Internal because it has no access modifier: PublishInfo (0) and Compress (1).
    /// </summary>
    enum SolutionTokenRegistryTree
    {
        PublishInfo = 0,
        Compress
    }
}
