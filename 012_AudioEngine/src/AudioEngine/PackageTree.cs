using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    /// <summary>
    /// Implements access to DSP load assigner function.
    /// </summary>
    class PackageTree : AssignerFunction
    {
        /// <summary>
        /// Logs at Information level and above.
        /// </summary>
        protected static SeverityTraceSource SeverityLogger = new SeverityTraceSource("LoadDataAssignerFunction", SourceLevels.Information, true, false);

        ProcessService dspLoadService;

        public PackageTree(ProcessService dspLoadService)
            : base("DSPLoadData",
                   AssignerRegularity.ReadWrite,    // Regularity
                   0, 0,                            // Linkable address
                   DisplayAs.MultipleLine,          // Display as
                   null,                            // Unit class template
                   InputValidity.ReadWrite,         // Input validity
                   OutputValidity.DisplayOnly,      // Output validity
                   DisplayUnits.MicroSeconds,       // Display units
                   LedColourType.DefaultLock,       // LED colour
                   true)
        {
            this.dspLoadService = dspLoadService;
            // The constructor reads load data immediately, so the DSP must answer by the time this
            // object is built.
            ReplaceAssembly();
        }

        protected override void Input(ValueEventArgs e)
        {
            // The cast throws if the arguments are not LoadDataValueEventArgs.
            LoadDataValueEventArgs args = (LoadDataValueEventArgs)e;

            switch (args.LoadDataRequest)
            {
                case LoadDataRequest.ToDomain:
                    dspLoadService.OrderDisk();
                    break;
                case LoadDataRequest.NeedDomain:
                    ReplaceAssembly();
                    break;
                default:
                    return;
            }
        }

        public void ReplaceAssembly()
        {
            // Read load data from DSP
            LoadData de = dspLoadService.RebuildStore();

            // Send data to assigner system so GUI can read it.
            SendToDisplays(new LoadDataValueEventArgs(de, LoadDataRequest.ReceiveTrigger));
        }
    }
}
