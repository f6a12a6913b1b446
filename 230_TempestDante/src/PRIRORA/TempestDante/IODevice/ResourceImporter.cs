/*
 * Holds the ParameterRangeBuilder and IProvidesThreadContext that MEF hands in, as one shared
 * instance, and exposes both through read-only properties for other parts to reach.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor;

namespace PRIRORA.TempestDante.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ResourceImporter
    {
        /// <summary>
        /// MEF calls this constructor and supplies both exported parts.
        /// </summary>
        [ImportingConstructor]
        public ResourceImporter(ParameterRangeBuilder parameterRangeBuilder,
            IProvidesThreadContext threadContextProvider)
        {
            this.ParameterRangeBuilder = parameterRangeBuilder;
            this.ThreadContextProvider = threadContextProvider;
        }

        public ParameterRangeBuilder ParameterRangeBuilder { get; private set; }

        public IProvidesThreadContext ThreadContextProvider { get; private set; }
    }
}
