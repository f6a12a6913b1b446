/*
 * Holds a channel destination record: Id is the channel number text, the base Name is the channel
 * name, and Index is the separate leg.
 */
namespace PatchRouting
{
    /// <summary>
    /// Represents destination Channel
    /// </summary>
    internal class DriveStackDriveConverter : QueueFactoryDriveConverter
    {
        private readonly string _index;
        public DriveStackDriveConverter(string id, string index, string name)
            : base(id, name)
        {
            _index = index;
        }

        public string Index { get { return _index; } }
    }
}
