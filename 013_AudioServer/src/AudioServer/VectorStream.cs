/*
 * Tracks which effects rack slot feeds a DSP destination and shows that slot number on displays.
 * BuildXmlFile stores the destination and subscribes PrintMemory to that destination's route
 * changes from the signal router service. Each time the routes change, PrintMemory works out the
 * slot and sends it to displays. Until BuildXmlFile has run, no update is sent.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace AudioServer
{
    // This controls the Rack Slot ID function which exposes information about which Rack Slot
    // a particular effect block is in.
    internal class VectorStream : PRIRORA.AssignerLib.DisableableAssignerFunction
    {
        /// <summary>
        /// Stays null until BuildXmlFile runs; while it is null, PrintMemory sends the invalid
        /// value.
        /// </summary>
        private PRIRORA.DspIO.IDspDest dest;
        private static readonly PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs invalidValue = new PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs();

        public VectorStream(string nameToken, PRIRORA.NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, PRIRORA.NetworkTypes.DisplayAs.DisplayAsEffectsRackSlotId, invalidValue, PRIRORA.NetworkTypes.InputValidity.InputInvalid, PRIRORA.NetworkTypes.OutputValidity.OutputValid, PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, PRIRORA.NetworkTypes.LedColourType.NotSet)
        {
            // The base class starts with InputInvalid, and this call then switches it to
            // InputValid.
            SetInputValidity(PRIRORA.NetworkTypes.InputValidity.InputValid, true);
        }

        /// <summary>
        /// Input is not expected here, so the value is ignored and an error is logged.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs value)
        {
            WindowEditor.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InsertRackSlotAssignerFunction received Input() but shouldn't.");
        }

        public void BuildXmlFile(PRIRORA.DspIO.IDspDest dest)
        {
            this.dest = dest;
            PRIRORA.ConsoleIO.DeviceEnvironment.Instance.Services.Get<PRIRORA.DspIO.DspSignalRouter>().GetInputRouteMonitor(dest).RoutesChanged += PrintMemory;
        }

        public void PrintMemory(object sender, PRIRORA.RoutingEngine.IO.RoutesEventArgs<PRIRORA.DspIO.IDspDest> e)
        {
            bool isRackSlot = false;
            int slot = -1;
            if (this.dest != null)
            {
                PRIRORA.RoutingEngine.Route[] routes = e.Routes;
                if (routes.Length > 0)
                {
                    // is this routed to an effect block slot?
                    PRIRORA.SolraLor.Address sourceAddress = routes[0].Source.Address;

                    // the effects matrix sub host
                    PRIRORA.SolraLor.Domains.SubHost effectsMatrix = PRIRORA.ConsoleIO.SubHostLookup.Instance.GetSubHost(PRIRORA.ConsoleIO.SubHostID.EffectsRack);
                    PRIRORA.SolraLor.Address effectsMatrixAddress = effectsMatrix.Address;

                    // Every source must lie under the rack and share the first source's nester.
                    // For example, two sources in the same slot give true; one outside the rack
                    // gives false, so slot stays -1.
                    isRackSlot = routes.Select(route => route.Source.Address).All(address => effectsMatrixAddress.Nests(address) && address.CreateNester().Equals(sourceAddress.CreateNester()));

                    if (isRackSlot)
                        slot = sourceAddress.Slot;
                }
            }

            PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs slotValue;
            if (isRackSlot)
            {
                slotValue = new PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs(slot);
            }
            else
            {
                slotValue = new PRIRORA.NetworkTypes.EffectsRackSlotIdValueEventArgs();   // Invalid value. Not connected
            }
            
            // Regularity and Regular come from the base class.
            WindowEditor.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Updating Rack Slot ID function for {0}, {1} to {2}", Regularity, Regular, slotValue);
            SendToDisplays(slotValue);
        }
    }
}
