using System;
using System.Linq;
using System.Text;

namespace PatchRouting
{
    /// <summary>
    /// The format for the "to side" for a patch
    /// </summary>
    /// <remarks>
    /// The patch has two "sides" to it.  These sides are related to the "send" and "receive" side  of the patch, but they can
    /// be physically in any order (i.e. either before or after the patch).  The <see cref="PathTableActivityQueue"/> provides functionality
    /// which is common to either the "to side" or the "from side".
    /// </remarks>
    internal class SymbolSerializerActivityQueue : PathTableActivityQueue
    {
        /// <summary>
        /// Leg of the destination channel, kept as a string.
        /// </summary>
        private readonly string index;

        /// <summary>
        /// A destination side: channel id, leg and name.
        /// </summary>
        public SymbolSerializerActivityQueue(string id, string index, string name) : base(id, name)
        {
            this.index = index;
        }

        public string Index
        {
            get { return index; }
        }
    }


    /// <summary>
    /// The file format for a side of a patch
    /// </summary>
    /// <remarks>
    /// A patch has two sides, the source and the destination.  This class implements functionality which is common to either side.
    /// </remarks>
    internal abstract class PathTableActivityQueue
    {
        private readonly string id;
        private readonly string name;

        protected PathTableActivityQueue(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Identifier of port 
        /// </summary>
        /// <remarks>
        /// The identifier can be any string, it does not have to be a number.
        /// </remarks>
        public string Id => id;

        /// <summary>
        /// Name of port 
        /// </summary>
        /// <remarks>
        /// The name is the name of the port and is just provided for human reference.
        /// </remarks>
        public string Name => name;

        /// <summary>
        /// Gives "id,name"; null parts give empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Id);
            sb.Append(",");
            sb.Append(Name);
            return sb.ToString();
        }
    }
}
