/*
 * Event data holding one integer id that is set at construction and cannot change afterwards.
 */
using System;

namespace IOActionManagement
{
    public class IdEventArgs : EventArgs
    {
        private readonly int id;

        public IdEventArgs(int id)
        {
            this.id = id;
        }

        public int Id
        {
            get {return id;}
        }
    }
}
