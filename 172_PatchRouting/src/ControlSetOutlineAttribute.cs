/*
 * Destination endpoint that adds an Index string to the inherited id and name; the inherited
 * ToString leaves Index out.
 */
using System;

namespace PatchRouting
{
    internal class ControlSetOutlineAttribute : DiskLayoutOutlineAttribute
    {
        private readonly string index;
        
        public ControlSetOutlineAttribute(string id, string index, string name) : base(id, name)
        {
            this.index = index;
        }

        public string Index
        {
            get
            {
                return index;
            }
        }
    }
}
