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
                case SignalFlows.Output:
                    return "outputs";
                case SignalFlows.Input:
                    return "inputs";
                // None, or a combined flag value, throws here. Callers must pass only Output or
                // Input.
                default:
                {
                    throw new ArgumentOutOfRangeException("Only " + SignalFlows.Output.ToString() + " and " + SignalFlows.Input.ToString() + " currently handled, received " + signalFlows.ToString() + " instead.");
                }
            }
        }
    }
}
