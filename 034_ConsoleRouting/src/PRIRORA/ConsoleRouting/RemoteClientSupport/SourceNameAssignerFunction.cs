/*
 * Shows, as text, the name of the source routed to one leg of a DSP dest, starting at "No Route".
 * The constructor resolves the dest's address from the DspIoRegistry, nests the leg under it, and
 * subscribes to the dest's input route monitor. On each RoutesChanged, only routes to or from that
 * nested address are kept and the first one's source is taken. A new display name is sent only
 * when that source differs from the last one.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <inheritdoc />
    /// <summary>
    /// Assigner function for Source name module.
    /// </summary>
    public class SourceNameAssignerFunction : DisableableAssignerFunction
    {
        const string NoRouteText = "No Route";
        private readonly Address routedDestAddress;

        public SourceNameAssignerFunction(string functionName, AssignerRegularity regularity, int regular, int index, IDspDest routingDest, int destLeg) : base(functionName, regularity, regular, index, DisplayAs.DisplayAsString, new TextValueEventArgs(NoRouteText), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            // Marked input-invalid, matching the empty Input override: the displayed name comes
            // only from route changes.
            SetInputValidity(InputValidity.InputInvalid, true);

            Address destAddress =
                DeviceEnvironment.Instance.Services.Get<DspIoRegistry>().Dests.GetAddress(routingDest);

            // destLeg must fit in a ushort; the cast does not check it.
            routedDestAddress = destAddress.CreateNested((ushort)destLeg, RoutingAssignerArgs.IoStyle.None);

            // The handler is attached here and not detached in this class, so the monitor keeps a
            // reference to this function.
            DeviceEnvironment.Instance
                .Services
                .Get<DspSignalRouter>()
                .GetInputRouteMonitor(routingDest).RoutesChanged += HandleRoutesChanged;
        }

        private static readonly Address NoRouteAddress = Address.FullyMasked;

        /// <summary>
        /// Starts at the no-route address to match the initial "No Route" text, so a first event
        /// with no route sends nothing.
        /// </summary>
        private Address currentSourceAddress = NoRouteAddress;


        /// <inheritdoc />
        /// <summary>
        /// Does nothing
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
        }

        private void HandleRoutesChanged(object sender, RoutesEventArgs<IDspDest> e)
        {
            Address sourceAddress;
            Route[] routes = e.Routes.ToOrFrom(routedDestAddress);
            if (routes.Any())
            {
                // Only the first matching route's source is shown.
                sourceAddress = routes.First().Source.Address;
            }
            else
            {
                sourceAddress = NoRouteAddress;
            }

            if (sourceAddress != currentSourceAddress)
            {
                currentSourceAddress = sourceAddress;

                string displayName;
                if (sourceAddress == NoRouteAddress)
                {
 
                    displayName = NoRouteText;
                }
                else
                {
                    string displayText = string.Empty;

                    // A null or empty domain name falls back to "No Route" even though a source is
                    // routed; currentSourceAddress still records that source, so the name is not
                    // looked up again until the routed source changes.
                    var displayDomainName = DomainDisplayNameGenerator.BuildPhysicalDomainName(sourceAddress, true);
                    if (displayDomainName != null)
                    {
                        displayText = displayDomainName.DisplayDomainName();
                    }

                    displayName = string.IsNullOrEmpty(displayText)
                        ? NoRouteText
                        : displayText;
                }

                SendToDisplays(new TextValueEventArgs(displayName));
            }
        }
    }
}
