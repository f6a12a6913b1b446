/*
 * Sets up the single-band variant of the band operator base. Only the type id, band count and
 * addresses are chosen here.
 */
namespace AudioEngine
{
    /// <summary>
    /// A single-band dynamic EQ operator.
    /// </summary>
    public sealed class OptionsLayout : BookmarkDesigner
    {
        /// <summary>
        /// With one band, the index equals the vector slot: at index 3 the only watched vector is
        /// (7, 3). CopyLine writes under the block at 5300.
        /// </summary>
        public OptionsLayout(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 7, 1, 11504, 11568, 5300,
                new ControlCollection(5303, 5302), new ControlCollection(5305, 5304),
                new ControlCollection(5307, 5306), new ControlCollection(5309, 5308),
                new ControlCollection(5311, 5310), new ControlCollection(5313, 5312),
                new ControlCollection(5315, 5314), new ControlCollection(5317, 5316),
                new ControlCollection(5319, 5318), new ControlCollection(5321, 5320),
                new ControlCollection(5323, 5322), new ControlCollection(5325, 5324),
                new ControlCollection(5327, 5326)) { }
    }
}
