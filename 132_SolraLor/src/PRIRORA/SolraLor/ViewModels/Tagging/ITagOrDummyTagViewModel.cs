namespace PRIRORA.SolraLor.ViewModels.Tagging
{
    /// <summary>
    /// An entry of a tag list: a tag, or a placeholder standing in a list of tags.
    /// </summary>
    public interface ITagOrDummyTagViewModel
    {
        string Value { get; }
    }
}
