/*
 * Source endpoint that adds a type string to the inherited id and name.
 */
using System;
using System.Text;

namespace PatchRouting
{
    internal class PartitionInfoOutlineAttribute : DiskLayoutOutlineAttribute
    {
        private readonly string type;
        public PartitionInfoOutlineAttribute(string id, string name, string type) : base(id, name)
        {
            this.type = type;
        }

        public string Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Extends the base text, so a source renders as "id,name,type".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(",");
            sb.Append(this.Type);
            return sb.ToString();
        }
    }
}
