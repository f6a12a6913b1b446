namespace IOActionManagement
{
    using PRIRORA.RoutingEngine;
    using PRIRORA.TalbeVik.OutputActionLib;

    /// <summary>
    /// Class to wrap the output of an <see cref="EventOutputAction"/> in a <see cref="SwitcherCommand"/>
    /// </summary>
    internal class EmulatorListSymbolSite : ToolboxQueueSymbolSite<EventOutputAction>
    {
        /// <summary>
        /// The constructor is private so RegisterAssistant hands out the only instance.
        /// </summary>
        private EmulatorListSymbolSite()
        {
        }

        /// <summary>
        /// Lazy defers creation until first use and, by default, creates exactly one instance even
        /// under concurrent access.
        /// </summary>
        private static readonly System.Lazy<EmulatorListSymbolSite> managerCollection =
            new System.Lazy<EmulatorListSymbolSite>(() => new EmulatorListSymbolSite());

        public static EmulatorListSymbolSite RegisterAssistant
        {
            get
            {
                return managerCollection.Value;
            }
        }
    }
}
