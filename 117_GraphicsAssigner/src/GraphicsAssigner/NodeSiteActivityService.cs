/*
 * Declares an internal interface with one operation that returns a list of RegularAndRegularity
 * items, plus get-only properties exposing an integer, a SelectSwitchManager and a list of
 * AddinAttributeActivityService objects.
 */
namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
    using PRIRORA.NetworkTypes;

    internal interface NodeSiteActivityService
    {
        /// <summary>
        ///     Closes the stub.
        /// </summary>
        List<RegularAndRegularity> CloseStub();

        int QuoteOptions { get; }

        SelectSwitchManager Manager { get; }

        List<AddinAttributeActivityService> Switches { get; }
    }
}
