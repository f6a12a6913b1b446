namespace Blacklight
{
#region USING_DIRECTIVES

using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.UtilsLib.Composition;

#endregion

    /// <summary>
    ///     Aggregates the audio signal resources that are to be assigned to a DSP core on an
    ///     <see cref="BlacklightPortDriver" />.
    /// </summary>
    /// <preliminary />
    internal sealed class DriveSite : EphemeralObject
    {
        #region READ-ONLY FIELDS

        /// <summary>
        ///     The port driver.
        /// </summary>
        private readonly PrimaryBlacklightPortDriver portDriver;

        #endregion

        /// <summary>
        /// The selector of the routable inputs of a MADI connector.
        /// </summary>
        private static Func<MadiConnector, IEnumerable<RoutableDspCardInput>> inputsSelector;

        /// <summary>
        /// The selector of the routable outputs of a MADI connector.
        /// </summary>
        private static Func<MadiConnector, IEnumerable<RoutableDspCardOutput>> outputsSelector;

        #region CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveSite"/> class.
        /// </summary>
        /// <param name="portDriver">The port driver.</param>
        public DriveSite(PrimaryBlacklightPortDriver portDriver)
        {
            this.portDriver = portDriver;
        }
        #endregion
        #region METHODS

        /// <summary>
        /// Selects the resources of the primary MADI ports, limited to the Blacklight channel count.
        /// </summary>
        /// <typeparam name="T">The resource type.</typeparam>
        /// <param name="portDriver">The port driver.</param>
        /// <param name="selector">The resource selector.</param>
        /// <returns>The selected resources.</returns>
        private static IEnumerable<T> SelectResources<T>(PrimaryBlacklightPortDriver portDriver, Func<MadiConnector, IEnumerable<T>> selector)
        {
            ConnectorSelector<T> connectorSelector = new ConnectorSelector<T>();
            connectorSelector.selector = selector;
            return
                portDriver.MadiOnBlacklight.PrimaryMadiPortDrivers
                    .SelectMany(connectorSelector.Select)
                    .Take(
                        (int)BlacklightSampleRateExtensions.BlacklightConnectionChannelCount(portDriver.SampleRate));
        }

        #endregion
        #region PUBLIC PROPERTIES

        /// <summary>
        ///     Gets the source resources.
        /// </summary>
        public IEnumerable<IDspSource> AllocateDriveAndClearCommand
        {
            get
            {
                PrimaryBlacklightPortDriver driver = this.portDriver;
                if (inputsSelector == null)
                {
                    inputsSelector = DriveSite.GetRoutableInputs;
                }

                return DriveSite.SelectResources(driver, inputsSelector);
            }
        }

        /// <summary>
        ///     Gets the destination resources.
        /// </summary>
        public IEnumerable<IDspDest> ResolveFormAndClearCommand
        {
            get
            {
                PrimaryBlacklightPortDriver driver = this.portDriver;
                if (outputsSelector == null)
                {
                    outputsSelector = DriveSite.GetRoutableOutputs;
                }

                return DriveSite.SelectResources(driver, outputsSelector);
            }
        }

        #endregion
        #region  STATICS

        /// <summary>
        /// Gets the routable inputs of a MADI connector.
        /// </summary>
        /// <param name="connector">The MADI connector.</param>
        /// <returns>The routable inputs.</returns>
        private static IEnumerable<RoutableDspCardInput> GetRoutableInputs(MadiConnector connector)
        {
            return connector.AllRoutableInputs;
        }

        /// <summary>
        /// Gets the routable outputs of a MADI connector.
        /// </summary>
        /// <param name="connector">The MADI connector.</param>
        /// <returns>The routable outputs.</returns>
        private static IEnumerable<RoutableDspCardOutput> GetRoutableOutputs(MadiConnector connector)
        {
            return connector.AllRoutableOutputs;
        }
        #endregion
        #region OTHER MEMBERS
        /// <summary>
        /// Applies a resource selector to the MADI connector of a primary MADI port driver.
        /// </summary>
        /// <typeparam name="T">The resource type.</typeparam>
        private sealed class ConnectorSelector<T>
        {
            #region FIELDS
            /// <summary>
            ///     The resource selector.
            /// </summary>
            public Func<MadiConnector, IEnumerable<T>> selector;
            #endregion

            #region METHODS

            /// <summary>
            /// Selects the resources of the MADI connector of a port driver.
            /// </summary>
            /// <param name="madiPortDriver">The primary MADI port driver.</param>
            /// <returns>The selected resources.</returns>
            public IEnumerable<T> Select(PrimaryMadiPortDriver madiPortDriver)
            {
                return this.selector(madiPortDriver.MadiConnector);
            }
            #endregion
        }
        #endregion

    }
}
