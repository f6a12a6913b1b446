/*
 * Holds a source endpoint record: the base Id and Name plus a device Type, which the source
 * translators match against their accepted types.
 */
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace PatchRouting
{
    /// <summary>
    /// Represents device driving destination
    /// </summary>
    internal class BookmarkDictionaryDriveConverter : QueueFactoryDriveConverter
    {
        private readonly string _type;
        /// <summary>
        /// The second argument is stored as the base Name, so Name holds whatever is passed as
        /// index.
        /// </summary>
        public BookmarkDictionaryDriveConverter(string id, string index, string type)
            : base(id, index)
        {
            _type = type;
        }

        public string Type { get { return _type; } }

        /// <summary>
        /// Renders "Id,Name,Type".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(base.ToString());
            builder.Append(",");
            builder.Append(Type);
            return builder.ToString();
        }
    }
}
