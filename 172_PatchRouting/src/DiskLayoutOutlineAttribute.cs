/*
 * Holds the id and name shared by both route endpoint types, set once through the derived
 * constructors and never changed afterwards.
 */
using System.Text;

namespace PatchRouting
{
    internal abstract class DiskLayoutOutlineAttribute
    {
        private readonly string id;
        private readonly string name;
        protected DiskLayoutOutlineAttribute(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string Id
        {
            get
            {
                return this.id;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Produces "id,name"; a null field contributes nothing, so only the comma remains.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Id);
            sb.Append(",");
            sb.Append(this.Name);
            return sb.ToString();
        }
    }
}
