/*
 * Sets up the two-band variant of the band operator base. All behaviour is inherited; only the
 * type id, band count and addresses are chosen here.
 */
namespace AudioEngine
{
    /// <summary>
    /// A two-band dynamic EQ operator.
    /// </summary>
    public sealed class AssistantSettings : BookmarkDesigner
    {
        /// <summary>
        /// At index 3 the watched vectors are (6, 6) and (6, 7), because the base starts at index
        /// times band count. Each pair gives the scheme handle first and the setter address one
        /// below it.
        /// </summary>
        public AssistantSettings(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 6, 2, 11408, 11456, 5200,
                new ControlCollection(5203, 5202), new ControlCollection(5205, 5204),
                new ControlCollection(5207, 5206), new ControlCollection(5209, 5208),
                new ControlCollection(5211, 5210), new ControlCollection(5213, 5212),
                new ControlCollection(5215, 5214), new ControlCollection(5217, 5216),
                new ControlCollection(5219, 5218), new ControlCollection(5221, 5220),
                new ControlCollection(5223, 5222), new ControlCollection(5225, 5224),
                new ControlCollection(5227, 5226)) { }
    }
}
