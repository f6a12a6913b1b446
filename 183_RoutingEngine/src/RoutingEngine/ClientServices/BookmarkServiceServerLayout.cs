namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    /// <summary>
    /// Provides extension methods that are used to calculate inventory routing.
    /// </summary>
    public static class BookmarkServiceServerLayout
    {
        /// <summary>
        /// Transforms the <see cref="IoStyle"/> of the current <see cref="StreamEventArgsServerLayout"/> to the opposite
        /// target <see cref="IoStyle"/>.
        /// </summary>
        /// <param name="stream">
        /// The stream for which the target <see cref="IoStyle"/> will be calculated.
        /// </param>
        /// <returns>
        /// An <see cref="IoStyle"/> for aggregating Inventory by their target <see cref="IoStyle"/>.
        /// </returns>
        public static IoStyle SearchPartition(this StreamEventArgsServerLayout stream)
        {
            // Returns the opposite direction, because a stream is matched against ends that face
            // the other way.
            switch (stream.EnableMemory)
            {
                case IoStyle.Input:
                    return IoStyle.Output;
                case IoStyle.Output:
                    return IoStyle.Input;
                default:
                    // A None or any other style throws here, so PrintStub never sees None from
                    // this call.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Checks whether a single <see cref="Signals"/> can be determined to be carried by exactly all of the 
        /// <see cref="Domain"/>s carried by a <see cref="StreamEventArgsServerLayout"/>.
        /// </summary>
        /// <param name="stream">
        /// The <see cref="StreamEventArgsServerLayout"/> for which to make the calculation.
        /// </param>
        /// <param name="signals">
        /// The <see cref="Signals"/> that are carried by all of the <see cref="Domain"/>s.
        /// </param>
        /// <returns>
        /// True if exactly one <see cref="Signals"/> is carried by all of the <see cref="Domain"/>s,
        /// otherwise False.
        /// </returns>
        public static bool DeployIcon(this StreamEventArgsServerLayout stream, ref Signals signals)
        {
            Domain[] domains = stream.Domains;
            ICarriesSignals[] carriers = domains.OfType<ICarriesSignals>().ToArray();
            // If even one domain cannot carry signals, no shared signal set can be named.
            if (carriers.Length != domains.Length)
            {
                return false;
            }

            // Equal signal values count once: domains carrying A, A and A give one value and
            // succeed, while A and B give two and fail.
            Signals[] carried = carriers.Select(carrier => carrier.CarriedSignals).Distinct().ToArray();
            if (carried.Length != 1)
            {
                return false;
            }

            // The ref argument is written only on success; when this returns false the caller's
            // value is left as it was.
            signals = carried[0];
            return true;
        }

        /// <summary>
        /// Creates a stub <see cref="EmulatorStreamServerLayout"/> for this <see cref="StreamEventArgsServerLayout"/>
        /// with the opposite <see cref="IoStyle"/> and the carried <see cref="Signals"/>.
        /// </summary>
        /// <param name="stream">
        /// The stream that will be used as the basis for the created <see cref="EmulatorStreamServerLayout"/>.
        /// </param>
        /// <returns>
        /// The <see cref="EmulatorStreamServerLayout"/> created from this <see cref="StreamEventArgsServerLayout"/>, or null
        /// if the <see cref="EmulatorStreamServerLayout"/> cannot be created.
        /// </returns>
        public static EmulatorStreamServerLayout PrintStub(this StreamEventArgsServerLayout stream)
        {
            IoStyle ioStyle = stream.SearchPartition();
            // This branch cannot be reached, because SearchPartition throws rather than returning
            // None.
            if (ioStyle == IoStyle.None)
            {
                return null;
            }

            Signals signals = Signals.None;
            // The result is ignored: if no single signal set is found, the stub keeps
            // Signals.None.
            stream.DeployIcon(ref signals);
            return new EmulatorStreamServerLayout(ioStyle) { CarriedSignals = signals };
        }

        /// <summary>
        /// Calculates which <see cref="IoStyle"/> the current <see cref="Domain"/> collection carries, if they are all one
        /// <see cref="IoStyle"/>.
        /// </summary>
        /// <param name="domains">
        /// The <see cref="Domain"/> collection for which the <see cref="IoStyle"/> should be calculated.
        /// </param>
        /// <returns>
        /// The <see cref="IoStyle"/> shared by all of the <see cref="Domain"/>s, otherwise <see cref="IoStyle.None"/>.
        /// </returns>
        public static IoStyle DisconnectAspect(this IEnumerable<Domain> domains)
        {
            // An empty collection gives no styles, and mixed styles give several; both return
            // None.
            IoStyle[] styles = domains.Select(domain => domain.Address.IOStyle).Distinct().ToArray();
            return styles.Length == 1 ? styles[0] : IoStyle.None;
        }
    }
}
