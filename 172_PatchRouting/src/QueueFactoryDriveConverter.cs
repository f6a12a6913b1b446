/*
 * Base for the source and destination record types, holding an Id and Name fixed at construction;
 * ToString joins them as "Id,Name", and a null part is appended as empty text.
 */
using System.Text;

namespace PatchRouting
{
    internal abstract class QueueFactoryDriveConverter
    {
        private readonly string _id;
        private readonly string _name;
        protected QueueFactoryDriveConverter(string id, string name)
        {
            _id = id;
            _name = name;
        }

        public string Id { get { return _id; } }
        public string Name { get { return _name; } }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Id);
            builder.Append(",");
            builder.Append(Name);
            return builder.ToString();
        }
    }
}
