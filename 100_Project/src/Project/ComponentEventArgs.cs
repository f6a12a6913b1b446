/*
 * Event arguments carrying a string tag and a ComponentLocation, both settable after construction.
 */
using System;

namespace Project
{
    internal class ComponentEventArgs : EventArgs
    {
        public ComponentEventArgs()
        {
        }

        public string Tag { get; set; }
        public ComponentLocation Data { get; set; }
    }
}
