using System;
using System.Linq;
using System.Text;

namespace PatchRouting
{
    /// <summary>
    /// The format for the "from side" for a patch
    /// </summary>
    /// <remarks>
    /// The patch has two "sides" to it.  These sides are related to the "send" and "receive" side  of the patch, but they can
    /// be physically in any order (i.e. either before or after the patch).  The <see cref="PathTableActivityQueue"/> provides functionality
    /// which is common to either the "to side" or the "from side".
    /// </remarks>
    internal class MenuItemDictionaryActivityQueue : PathTableActivityQueue
    {
        /// <summary>
        /// Device type of the source, kept as read.
        /// </summary>
        private readonly string type;

        public MenuItemDictionaryActivityQueue(string id, string name, string type) : base(id, name)
        {
            this.type = type;
        }

        public string Type { get { return type; } }

        /// <summary>
        /// Gives "id,name,type", adding the type to the common side text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(",");
            sb.Append(Type);
            return sb.ToString();
        }
    }
}
