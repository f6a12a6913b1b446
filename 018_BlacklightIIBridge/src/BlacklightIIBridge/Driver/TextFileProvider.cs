namespace BlacklightIIBridge.Driver
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.BlacklightIIBridge;

    using PRIRORA.IODevice.Control;
    using static PRIRORA.TempestDante.IODevice.Control.EventCountDeviceParameter;

    /// <summary>
    /// The device factory template event parameter provider.
    /// </summary>
    internal sealed class TextFileProvider : ParameterFactoryLookup<DiagnosticEventParameterId>
    {
        #region Fields

        /// <summary>
        /// The parameter name map.
        /// </summary>
        private static readonly Dictionary<DiagnosticEventParameterId, Type> parameterFactories = new Dictionary<DiagnosticEventParameterId, Type>
            {
                { DiagnosticEventParameterId.EventCountsST, typeof(Factory) }
            };

        #endregion

        #region Properties

        /// <summary>Gets the parameter name map.</summary>
        /// <value>The parameter name map.</value>
        protected override Dictionary<DiagnosticEventParameterId, Type> ParameterFactories
        {
            get
            {
                // Only EventCountsST has a factory; any other diagnostic event parameter id finds
                // no entry. The static map is shared by every instance of this provider.
                return parameterFactories;
            }
        }

        #endregion
    }
}
