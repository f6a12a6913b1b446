using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.Collections.Generic;


namespace PRIRORA.RouterCard.GenericControl
{
    /// <summary>
    /// Controls the assignment of the front panel adcs of the devices on a port
    /// to the adc parameter controllers of this rack.
    /// </summary>
    class AdcSlotAssignment
    {
        #region Types

        /// <summary>
        /// Number of adc parameter controllers managed per device.
        /// </summary>
        public const int maxAdcParameterControllers = 32;
        /// <summary>
        /// Number of devices supported for any one rack.
        /// </summary>
        public const int maxInstances = 2;
        /// <summary>
        /// Total number of DSP functions this class supports.
        /// </summary>
        public const int maxDspFunctions = maxAdcParameterControllers * maxInstances;
        #endregion

        #region Constructors
        //--------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="AdcSlotAssignment" /> class.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <param name="devices">The devices.</param>
        //--------------------------------------------------------------------
        public AdcSlotAssignment(MadiPortDriver port, DeviceCollection devices)
            : base()
        {
            // Every slot receives the same assigner arguments, and each slot is told apart only by
            // its controller index.
            AssignerRegularity assignerRegularity;
            int firstAssignerMemberIndex, numberOfPartsPerAssigner;
            port.GetAssignerFunctionArguments(out assignerRegularity, out firstAssignerMemberIndex, out numberOfPartsPerAssigner);

            //
            //  First create our AdcParameterControllers. We pass in the index range arguments
            //  to be provided to our AdcControllers so that they can create the functions they
            //  provide on the net.
            //
            adcParameterControllers = CreateAdcParameterControllers(assignerRegularity, firstAssignerMemberIndex, numberOfPartsPerAssigner);

            //
            //  Then watch the devices collection for changes.
            // 
            frontPortsAdcs = devices;
            // Any change to the collection rebuilds every connection from scratch in
            // SetupHandlers.
            frontPortsAdcs.CollectionChanged += new EventHandler(FrontPortsAdc_CollectionChanged);

            //
            // Initial handlers setup.
            //
            SetupHandlers();
        }
        #endregion

        #region Private Methods

        //--------------------------------------------------------------------
        /// <summary>
        /// Creates the adc parameter controllers for all devices of the rack.
        /// </summary>
        //--------------------------------------------------------------------
        private static AdcParametersControlSlot[] CreateAdcParameterControllers(AssignerRegularity assignerRegularity, int firstAssignerMemberIndex, int numberOfPartsPerAssigner)
        {
            // Controller indices are one-based, running from 1 to maxDspFunctions (64), while
            // array positions are zero-based. Slot N therefore sits at adcParameterControllers[N -
            // 1].
            return (
                     from adcControllerIndex in Enumerable.Range(1, maxDspFunctions)
                     select new AdcParametersControlSlot(assignerRegularity, firstAssignerMemberIndex, numberOfPartsPerAssigner, adcControllerIndex)
                   ).ToArray();
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Handles the CollectionChanged event of the devices collection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        //--------------------------------------------------------------------
        void FrontPortsAdc_CollectionChanged(object sender, EventArgs e)
        {
            SetupHandlers();
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Remove handler and re populate back-end with connections.
        /// </summary>
        //--------------------------------------------------------------------
        private void SetupHandlers()
        {
            // All slots are detached first, so slots belonging to a removed device, or holding
            // surplus ADCs, end up with no ADC.
            ClearAllConnections();

            //
            //  Assign back end data
            //
            foreach (var lookup in from entry in frontPortsAdcs.Select(device => new { device, functions = EnumerateAdcParameterControllers(device.IndexOnHost) })
                                   from pair in EnumerateFrontPortAdcs(entry.device as IHostsRouterCard).Zip(entry.functions, (adc, slot) => new { adc, slot })
                                   select pair)
            {
                lookup.slot.AttachAdc(lookup.adc);
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Clears the back end connections.
        /// </summary>
        //--------------------------------------------------------------------
        private void ClearAllConnections()
        {
            //
            //  Set all backend data to null.
            //
            foreach (var parameter in adcParameterControllers)
            {
                parameter.DetachAdc();
            }
        }

        #region Private Helpers
        //--------------------------------------------------------------------
        /// <summary>
        /// Returns the adc parameter controllers reserved for the device at the given index on the host.
        /// </summary>
        //--------------------------------------------------------------------
        IEnumerable<AdcParametersControlSlot> EnumerateAdcParameterControllers(int instanceIndex)
        {
            // Each host index owns a block of 32 consecutive slots: index 0 gets positions 0 to 31
            // and index 1 gets 32 to 63. Indices of 2 or more get no slots, and a negative index
            // would fall outside the array.
            return instanceIndex >= maxInstances ? 
                Enumerable.Empty<AdcParametersControlSlot>() : 
                from adcIndex in Enumerable.Range(instanceIndex * maxAdcParameterControllers, maxAdcParameterControllers)
                select adcParameterControllers[adcIndex];

        }
        /// <summary>
        /// On an I/O card, returns the Adc on each card presented as an enumerable object.
        /// </summary>
        //--------------------------------------------------------------------
        public static IEnumerable<CardInput> EnumerateFrontPortAdcs(IHostsRouterCard device)
        {
            // Any missing link in the chain yields an empty sequence rather than throwing. Cards
            // whose Adcs is null are skipped, and ADCs keep the order of their cards.
            return device == null ?
                Enumerable.Empty<CardInput>() :
                device.RouterCard == null ?
                    Enumerable.Empty<CardInput>() :
                    device.RouterCard.HostedIOCards == null ?
                        Enumerable.Empty<CardInput>() :
                        device.RouterCard.HostedIOCards
                            .Select(ioCard => ioCard.Adcs)
                            .WhereNotNull()
                            .SelectMany(adcs => adcs);

        }

        #endregion

        //--------------------------------------------------------------------
        /// <summary>
        /// Creates the adc slot assignment for each main DSP core port.
        /// </summary>
        //--------------------------------------------------------------------
        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortController : IControlsMadiPorts
        {
            public MadiPortController()
            {
            }

            /// <summary>
            /// The assignment object is not kept here; it stays alive through its subscription to
            /// the hosted-devices collection.
            /// </summary>
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port)
            {
                new AdcSlotAssignment(port, ((DevicesHost)port.DevicesHost).HostedDevices);
            }
        }
        #endregion

        #region Private Fields
        //
        // The ADC parameter controllers for this instance of the rack.
        //
        private readonly AdcParametersControlSlot[] adcParameterControllers;
        private readonly DeviceCollection frontPortsAdcs;
        #endregion
    }
}
