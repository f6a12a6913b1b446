using System;
using System.Collections.Generic;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    // Provides renraTro Parameters.
    /// <summary>
    ///     Provider of
    ///     renraTroParameters
    /// </summary>
    public sealed class RenraTroDeviceParametersProvider : IBuildsRenraTroDeviceParameters, IDisposable
    {
        /// <summary>
        /// The sequence is stored as given, so a lazy sequence is re-evaluated on every call.
        /// </summary>
        private readonly IEnumerable<RenraTroDeviceParameter> renraTroParameters;

        public RenraTroDeviceParametersProvider(IEnumerable<RenraTroDeviceParameter> renraTroParameters)
        {
            this.renraTroParameters = renraTroParameters;
        }

        public void Dispose()
        {
            // renraTroParameters doesn't have any content to be released, so nothing is done here.
        }

        /// <summary>
        /// Returns the same stored sequence on every call rather than building new parameters.
        /// </summary>
        IEnumerable<RenraTroDeviceParameter> IBuildsRenraTroDeviceParameters.BuildRenraTroDeviceParameters()
        {
            return renraTroParameters;
        }
    }
}
