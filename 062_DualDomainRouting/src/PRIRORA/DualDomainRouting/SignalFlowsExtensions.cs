namespace PRIRORA.DualDomainRouting
{
    using System;
    using SolraLor;

    public static class SignalFlowsExtensions
    {
        /// <summary>
        /// Turns a single direction into the plural word used in status messages.
        /// </summary>
        public static string DirectionAsString(this SignalFlows signalFlows)
        {
            switch (signalFlows)
            {
                case SignalFlows.Tx:
                    return "outputs";
                case SignalFlows.Rx:
                    return "inputs";
                // None, or a combined flag value, throws here. Callers must pass only Tx or
                // Rx.
                default:
                {
                    throw new ArgumentOutOfRangeException("Only " + SignalFlows.Tx.ToString() + " and " + SignalFlows.Rx.ToString() + " currently handled, received " + signalFlows.ToString() + " instead.");
                }
            }
        }
    }
}
