using System.Collections.Generic;
using BulkIO.GenericControl;

namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// A component that requires knowledge of previously-imported MADI ports.
    /// </summary>
    public interface IConfiguresImportedControllers
    {
        /// <summary>
        /// Handed ports imported earlier so the implementer can configure itself against them.
        /// </summary>
        void ConfigureImportedControllers(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }
}
