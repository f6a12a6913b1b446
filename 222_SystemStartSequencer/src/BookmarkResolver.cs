namespace SystemStartSequencer
{
    /// <summary>
    /// Interface for all helper objects in the SystemStartSequence
    /// to clean up after exit
    /// </summary>
    public interface BookmarkResolver
    {
        bool FreeActivity { get; }
        void SortPage();
        void Check();
    }
}
