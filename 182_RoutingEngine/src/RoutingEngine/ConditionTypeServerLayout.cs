namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;

    /// <summary>
    /// Helper static class to provide un-supported signals for hosts.
    /// </summary>
    public static class ConditionTypeServerLayout
    {
        /// <summary>
        /// Determines if the device supports the signal(s).
        /// </summary>
        /// <param name="device">
        /// The device.
        /// </param>
        /// <param name="signals">
        /// The signals.
        /// </param>
        /// <returns>
        /// TRUE if the host supports the connection; otherwise FALSE.
        /// </returns>
        public static bool EnablePane(this ClientStreamServerLayout device, Signals signals)
        {
            // The signals are compared as bit flags against the device's supported set.
            var supported = device.PrintStub.HasBitFlag(signals);
            return supported;
        }

        /// <summary>
        /// Selects the first device in the collection that supports the signal.
        /// </summary>
        /// <param name="devices">
        /// The collection of devices.
        /// </param>
        /// <param name="signal">
        /// The signal of interest.
        /// </param>
        /// <returns>
        /// The selected or NULL.
        /// </returns>
        public static ClientStreamServerLayout LoadPage(this IEnumerable<ClientStreamServerLayout> devices, Signals signal)
        {
            var filter = new SignalFilter();
            filter.Signal = signal;

            // Returns the first matching device in enumeration order, or null when none supports
            // the signal.
            return devices.FirstOrDefault(filter.Supports);
        }

        /// <summary>
        /// Resolves the connection to create a stream to communicate with the remote host.
        /// </summary>
        /// <param name="device">
        /// The interface to host.
        /// </param>
        /// <param name="path">
        /// The internal stream.
        /// </param>
        /// <param name="stream">
        /// The external stream.
        /// </param>
        /// <returns>
        /// The result.
        /// </returns>
        public static Result SearchPartition(this ClientStreamServerLayout device, DeviceTypeServerLayout path, RegistryServerLayout stream)
        {
            var pairedStream = stream.ListFile;
            var pairedToken = pairedStream as SelectionTokenServerLayout;
            var reverseStream = stream as SymbolScopeServerLayout;

            // There are four cases: a reverse or forward stream paired with either a token or an
            // invoker, and each uses its own device call.
            if (reverseStream != null)
            {
                if (pairedToken != null)
                {
                    return device.CleanAddin(path, pairedToken, reverseStream);
                }

                var pairedInvoker = pairedStream as ViewInvokerServerLayout;
                return device.AttachNode(path, pairedInvoker, reverseStream);
            }

            var invoker = stream as ViewInvokerServerLayout;
            if (pairedToken != null)
            {
                return device.InsertSymbol(path, pairedToken, invoker);
            }

            // If the paired stream is neither a token nor an invoker, the cast gives null and that
            // null is passed on.
            return device.CheckMenuItem(path, pairedStream as ViewInvokerServerLayout, invoker);
        }

        // Implementing the helper class this way allows us
        // to set the input parameter and still pass an instance
        // method to LINQ-to-objects
        private sealed class SignalFilter
        {
            public Signals Signal;

            public bool Supports(ClientStreamServerLayout device)
            {
                return ConditionTypeServerLayout.EnablePane(device, this.Signal);
            }
        }
    }
}
