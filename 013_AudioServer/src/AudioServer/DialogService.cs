/*
 * Shows a meter block and manages its DSP block. The two-argument constructor only sets up the
 * base and calls CloseLine. The four-argument one chains to it and then loads a FileLoader named
 * after queryID plus "Meter", so sessionHeader stays null when the shorter constructor is used
 * alone, which is why FindForm checks it. ConnectActivity obtains the block from FindDatabase, and
 * UncheckBuilder returns and clears it, both under the managerPosition lock.
 */
using PRIRORA.GenericFunctionLib;
using High_Availability;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Meter;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary> GUI visualiser for the meter block.</summary>
    internal class DialogService : MenuLayout, MenuSet
    {
        public static readonly SeverityTraceSource firstHandler = new SeverityTraceSource("MeterBlock", true);
        private readonly FileLoader sessionHeader;

        public DialogService(AssignerRegularity queryID, int activeFont) : base(queryID, activeFont, AutoSection.DspPackageReRouted, LedColourType.Off, false, false)
        {
            CloseLine();
        }

        public DialogService(string queryID, AssignerRegularity activeFont, int sessionCache, ContextEventArgs uriHandle)
            : this((activeFont), (sessionCache))
        {
            LoadClient(sessionHeader = new FileLoader((queryID) + "Meter", activeFont, sessionCache, 0, this, windowAvailable, uriHandle, 0, DisplayAs.GroupSelection));
        }

        /// <summary>
        /// Kept in the inherited timerCount; yields null when nothing is held or the held object is
        /// of another type.
        /// </summary>
        private AudioEngine.SymbolService RemoveStub
        {
            get { return timerCount as AudioEngine.SymbolService; }
            set { timerCount = value; }
        }

        public override int AttachTextFile
        {
            get { return 0; }
        }

        protected override void ConnectActivity()
        {
            lock (managerPosition)
            {
                RemoveStub = DriveDictionary.ReduceSelection.FindDatabase.PublishClient();
            }
        }

        protected override void UncheckBuilder()
        {
            lock (managerPosition)
            {
                if (RemoveStub != null)
                {
                    DriveDictionary.ReduceSelection.FindDatabase.BatchBuildTemplate(RemoveStub);
                }

                RemoveStub = null;
            }
        }

        void MenuSet.FindForm()
        {
            if (sessionHeader != null)
            {
                sessionHeader.LoadTeltanex();
            }
        }
    }
}
