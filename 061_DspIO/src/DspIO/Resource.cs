/*
 * Adapts the generic stream interface to DSP routing for digital signals. Each call chooses its
 * action by device type and hands it to BuilderLoader: Rx makes a route, and Tx clears the route
 * into the destination. Where a state or result is passed instead of an address, the endpoint is
 * first looked up through DialogStream, and a miss returns DspOutputNotFound or DspInputNotFound
 * without routing. CleanAddin and CheckMenuItem always return NotSupported.
 */
namespace DspIO
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.CmdInterp;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streams;

    [Export(typeof(ClientStreamServerLayout))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class Resource : ClientStreamServerLayout
    {
        private readonly DialogStream dspServices;

        private readonly BuilderLoader resourceManager;


        [ImportingConstructor]
        private Resource(BuilderLoader resourceManager, DialogStream dialogStream)
        {
            this.resourceManager = resourceManager;
            dspServices = dialogStream;
        }

        /// <summary>
        /// Fixed at digital, matching the Signals.Digital that PageContext is built with.
        /// </summary>
        public Signals PrintStub
        {
            get
            {
                return Signals.Digital;
            }
        }

        public bool DisconnectAspect
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Works from addresses only. Rx routes Source into Destination, and Tx clears whatever
        /// feeds Destination without using Source. Any other device type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        Result ClientStreamServerLayout.SortReference(DeviceTypeServerLayout deviceType, InternalStream stream)
        {
            switch (deviceType)
            {
                case DeviceTypeServerLayout.Rx:
                    return resourceManager.EnablePane(stream.Source, stream.Destination);
                case DeviceTypeServerLayout.Tx:
                    return resourceManager.LoadPage(stream.Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        Result ClientStreamServerLayout.CleanAddin(DeviceTypeServerLayout deviceType, SelectionTokenServerLayout result, SymbolScopeServerLayout state)
        {
            return Result.NotSupported;
        }

        /// <summary>
        /// The source comes from the state's receive side. Tx checks that source as well, so a
        /// missing source yields DspOutputNotFound even when only a clear was asked for.
        /// </summary>
        Result ClientStreamServerLayout.AttachNode(DeviceTypeServerLayout deviceType, ViewInvokerServerLayout result, SymbolScopeServerLayout state)
        {
            GroupService dspService = dspServices.SearchPartition.DeployIcon(state);
            if (dspService == null)
            {
                return Result.DspOutputNotFound;
            }

            switch (deviceType)
            {
                case DeviceTypeServerLayout.Rx:
                    // ActivityContext.LoadPage turns the found service into the pair form that
                    // this EnablePane overload takes.
                    return resourceManager.EnablePane(ActivityContext.LoadPage<GroupService>(dspService), state.Destination);
                case DeviceTypeServerLayout.Tx:
                    return resourceManager.LoadPage(state.Destination);
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        /// <summary>
        /// The destination input is found from the result's transmit side. Rx routes result.Source
        /// into it, and Tx clears it directly without resolving an address.
        /// </summary>
        Result ClientStreamServerLayout.InsertSymbol(DeviceTypeServerLayout deviceType, SelectionTokenServerLayout result, ViewInvokerServerLayout dspOutput)
        {
            ActionEventArgs action = dspServices.DeployIcon.PrintStub(result);
            if (action == null)
            {
                return Result.DspInputNotFound;
            }

            switch (deviceType)
            {
                case DeviceTypeServerLayout.Rx:
                    return resourceManager.EnablePane(result.Source, ActivityContext.LoadPage<ActionEventArgs>(action));
                case DeviceTypeServerLayout.Tx:
                    return resourceManager.InsertSymbol(ActivityContext.LoadPage<ActionEventArgs>(action));
                default:
                    throw new ArgumentOutOfRangeException("action");
            }
        }

        Result ClientStreamServerLayout.CheckMenuItem(DeviceTypeServerLayout deviceType, ViewInvokerServerLayout result, ViewInvokerServerLayout dspOutput)
        {
            return Result.NotSupported;
        }
    }
}
