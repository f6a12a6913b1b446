/*
 * Event arguments carrying one ProcessConverterServerLayout, fixed at construction and exposed
 * read-only through LoadPage.
 */
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class ActivatorListServerLayout : ValueEventArgs
    {
        private readonly ProcessConverterServerLayout nextPropStore;
        public ActivatorListServerLayout(ProcessConverterServerLayout nextPropStore)
        {
            this.nextPropStore = nextPropStore;
        }
        /// <summary>
        /// Returns the constructor's argument as stored, with no null check, so a null passed in
        /// comes back as null.
        /// </summary>
        public ProcessConverterServerLayout LoadPage
        {
            get
            {
                return nextPropStore;
            }
        }
    }
}
