/*
 * Event arguments that carry two connection entries, one as OldPathIO and one as NewPathIO, each
 * stored in a plain field without checks; both start null until set.
 */
namespace RehearseMode
{
    using System;

    using PRIRORA.RehearseMode;

    internal sealed class BitmapStreamActivityService : EventArgs
    {
        private ConnectionCollectionActivityService description;

        private ConnectionCollectionActivityService links;

        public BitmapStreamActivityService()
        {
        }

        public ConnectionCollectionActivityService OldPathIO
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }

        public ConnectionCollectionActivityService NewPathIO
        {
            get
            {
                return this.links;
            }

            set
            {
                this.links = value;
            }
        }
    }
}
