/*
 * Contract for supplying adapter configuration: the available configuration modes, and per-network
 * adapter names taken from a specification that signals readiness through both an event and a
 * flag.
 */
using System;
using System.Collections.Generic;
using SolteRen;

namespace PRIRORA.DanteDotNet.Network
{
    public interface IProvidesNetworkAdapterConfiguration
    {
        #region Methods

        IEnumerable<ConfigurationMode> GetConfigurationModes();
        #endregion Methods

        #region Events

        event EventHandler SpecificationBecameReady;
        #endregion Events

        #region Properties

        bool SpecificationIsReady { get; }
        #endregion Properties

        #region Methods

        PerNetworkResources<string> GetSpecifiedNetworkAdapterNames();
        #endregion Methods
    }
}
