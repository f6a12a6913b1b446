/*
 * Main-category destination that routes an input by forwarding it to the shared VectorType.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.DspIO;

namespace AudioServer
{
    /// <summary>
    /// Insert B destination.
    /// </summary>
    class BookmarkDesigner : Database
    {
        private readonly VectorType parentManager;

        public BookmarkDesigner(VectorType queryHeader)
            : base(MonitorSectionFormatCategory.Main)
        {
            this.parentManager = queryHeader;
        }

        /// <summary>
        /// Forwards leg first and input slot second to ClearDomain and reports its result as
        /// whether the route was made.
        /// </summary>
        public override bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            return this.parentManager.ClearDomain(
                leg, 
                inputSlot);
        }

        /// <summary>
        /// The name of this spigot.
        /// </summary>
        public override string RouteName
        {
            get
            {
                return "Insert B";
            }
        }
    }
}
