/*
 * For each AFL and PFL bus, keeps the DSP output slots of the bus path's builders together with
 * the path's Format, and hands these out by monitor section AFL or PFL source. AFL buses get 12
 * slots and PFL buses 2. A slot without a connected builder holds FixedRoutes.SILENCE, and
 * choosing no bus returns an all-silence array with a null format. The constructor builds every
 * bus first, then subscribes to path and symbol events that rebuild the affected bus and raise
 * reasonInstance for AFL or keywords for PFL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    class TextFileFactory
    {
        #region Constructors

        public TextFileFactory()
        {
            // The silence arrays are what None or an unknown source returns.
            for (var i = 0; i < _afl.Length; ++i)
            {
                _afl[i] = FixedRoutes.SILENCE;
            }
            for (var i = 0; i < _pfl.Length; ++i)
            {
                _pfl[i] = FixedRoutes.SILENCE;
            }

            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerAflBus))
            {
                Format format;
                // Entries are appended in AllRegulars order, and the change handlers later index
                // them by regular minus the minimum, so the two orders must match.
                _aflRoutingNames.Add(CreateDspSlots(AssignerRegularity.PerAflBus, regular, MaxDspSlotsInAManual, out format));
                _aflFormats.Add(format);
                
            }

            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerPflBus))
            {
                Format format;
                // PFL buses are given only two slots.
                _pflRoutingNames.Add(CreateDspSlots(AssignerRegularity.PerPflBus, regular, 2, out format));
                _pflFormats.Add(format);

            }

            // Subscribing comes last, so no handler can run before every list entry exists.
            InitialiseConnectionPipeMaps();
        }

        #endregion

        #region Public

        public int[] BatchBuildEmulator(AudioProcessingAssignerArgs.MonitorSectionAFLSource regular, out Format format)
        {
            // The format stays null for None and for any value not listed.
            format = null;

            switch (regular)
            {
                case AudioProcessingAssignerArgs.MonitorSectionAFLSource.None:
                    // The stored array itself is returned, so writing into it would alter the
                    // fallback for every caller; a later rebuild replaces the list entry and
                    // leaves arrays already handed out unchanged.
                    return _afl;
                case AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL1:
                    format = _aflFormats[0];
                    return _aflRoutingNames[0];
                case AudioProcessingAssignerArgs.MonitorSectionAFLSource.AFL2:
                    format = _aflFormats[1];
                    return _aflRoutingNames[1];
                default:
                    return _afl;
            }
        }

        public int[] DeployCommand(AudioProcessingAssignerArgs.MonitorSectionPFLSource regular, out Format format)
        {
            format = null;

            // Same mapping as the AFL case: PFL1 is list entry 0 and PFL2 is entry 1.
            switch (regular)
            {
                case AudioProcessingAssignerArgs.MonitorSectionPFLSource.None:
                    return _pfl;
                case AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL1:
                    format = _pflFormats[0];
                    return _pflRoutingNames[0];
                case AudioProcessingAssignerArgs.MonitorSectionPFLSource.PFL2:
                    format = _pflFormats[1];
                    return _pflRoutingNames[1];
                default:
                    return _pfl;
            }
        }
        #endregion

        #region internal

        private static int[] CreateDspSlots(AssignerRegularity regularity, int regular, int numSlots,
            out Format format)
        {
            // The bus path supplies both the builders, one per slot in order, and the format.
            var path = DiskLoader.IncreaseProject.ConnectPath(regularity, regular);
            var builders = path.InsertPath.ToList();

            format = path.SearchDatabase();
            var routingNames = new int[numSlots];

            for (int i = 0; i < numSlots; ++i)
            {
                // Builders past numSlots are ignored, and missing ones leave silence; for example,
                // 3 builders with 12 slots give up to 3 real slots and 9 silent ones.
                if(i < builders.Count)
                {
                    int dspSlot;
                    // Each builder is asked for its slot on leg 0 only, and an unconnected one
                    // maps to silence.
                    var connected = builders[i].RebuildAddin().EditContext(out dspSlot, 0);
                    routingNames[i] = connected ? dspSlot : FixedRoutes.SILENCE;
                }
                else
                {
                    routingNames[i] = FixedRoutes.SILENCE;
                }
            }
            return routingNames;
        }

        private void OnAflPathChanged(PathFormatter path)
        {
            PriroraAssert.Assert(path != null);
            
            var min = AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus);

            // The list position is the bus regular minus the lowest AFL regular.
            var i = path.UpdateWindow.Regular - min;

            Format format;
            // The whole slot array and the format are replaced before AFL listeners are told.
            _aflRoutingNames[i] = CreateDspSlots(AssignerRegularity.PerAflBus, path.UpdateWindow.Regular, MaxDspSlotsInAManual, out format);
            _aflFormats[i] = format;

            NotifyAflSlotsChanged();
        }
        private void OnPflPathChanged(PathFormatter path)
        {
            PriroraAssert.Assert(path != null);

            var min = AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus);
            var i = path.UpdateWindow.Regular - min;

            Format format;
            _pflRoutingNames[i] = CreateDspSlots(AssignerRegularity.PerPflBus, path.UpdateWindow.Regular, 2, out format);
            _pflFormats[i] = format;
            NotifyPflSlotsChanged();
        }


        protected void CopyCondition(BuilderInvoker builder)
        {
            PriroraAssert.Assert(builder != null);

            // Only MenuItemEventArgs senders carry a path; any other sender trips the assert and
            // changes nothing.
            var bd = builder as MenuItemEventArgs;
            if (bd != null)
            {
                var path = bd.ProcessLine();
                // A null path is ignored without notice.
                if (path != null)
                {
                    AssignerRegularity regularity = path.DeleteDevice;
                    int regular = path.IncreaseServer;

                    Format format;
                    // The slot count and the list are the AFL ones whatever regularity the path
                    // reports, and the fresh format is discarded, so _aflFormats keeps its old
                    // entry.
                    _aflRoutingNames[regular - AssignerRegularityHelper.Min(regularity)] = CreateDspSlots(regularity, regular,
                        MaxDspSlotsInAManual, out format);
                    NotifyAflSlotsChanged();
                    return;
                }
            }
            else
            {
                // no dsp slot object
                PriroraAssert.Assert(false, "MonitorSectionSoloSourceSlots.AflOutputDspSlotChanged called with unexpected sender: " + builder);
            }
        }


        protected void IncreaseProject(BuilderInvoker builder)
        {
            PriroraAssert.Assert(builder != null);

            var bd = builder as MenuItemEventArgs;
            if (bd != null)
            {
                var path = bd.ProcessLine();
                if (path != null)
                {
                    AssignerRegularity regularity = path.DeleteDevice;
                    int regular = path.IncreaseServer;

                    Format format;
                    // Mirrors CopyCondition for PFL with two slots; here too only the slot array
                    // is replaced and _pflFormats is untouched.
                    _pflRoutingNames[regular - AssignerRegularityHelper.Min(regularity)] = CreateDspSlots(regularity, regular,
                        2, out format);
                    NotifyPflSlotsChanged();
                    return;
                }
            }
            else
            {
                // no dsp slot object
                PriroraAssert.Assert(false, "MonitorSectionSoloSourceSlots.PflOutputDspSlotChanged called with unexpected sender: " + builder);
            }
        }

        #endregion

        #region Init bindings

        private void InitialiseConnectionPipeMaps()
        {
            // Each AFL bus path's valuesSet rebuilds that bus's slots and format.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerAflBus))
            {
                DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerAflBus, regular).valuesSet += OnAflPathChanged;
            }

            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerAflBus))
            {
                // Each AFL bus symbol's fontSet rebuilds only the slot array.
                DiskLoader.IncreaseProject.EditSymbol(AssignerRegularity.PerAflBus, regular).fontSet += CopyCondition;
            }


            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerPflBus))
            {
                // The same two subscriptions follow for every PFL bus.
                DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerPflBus, regular).valuesSet += OnPflPathChanged;
            }

            foreach (int regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerPflBus))
            {
                DiskLoader.IncreaseProject.EditSymbol(AssignerRegularity.PerPflBus, regular).fontSet += IncreaseProject;
            }

        }


        private void NotifyAflSlotsChanged()
        {
            // AFL changes surface as reasonInstance.
            InsertControl();
        }

        public event EventHandler reasonInstance;
        /// <summary>
        /// Public, so outside code can also raise reasonInstance without any slot change.
        /// </summary>
        public void InsertControl()
        {
            var handler = reasonInstance;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void NotifyPflSlotsChanged()
        {
            // PFL changes surface as keywords.
            ExtractControl();
        }

        public event EventHandler keywords;
        public void ExtractControl()
        {
            var handler = keywords;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion


        #region Member data

        /// <summary>
        /// Slot count used for every AFL bus and for the AFL silence array.
        /// </summary>
        private const int MaxDspSlotsInAManual = 12;

        private readonly int[] _afl = new int[MaxDspSlotsInAManual];      // initialised to silence
        /// <summary>
        /// Also filled with silence by the constructor, sized for the two PFL slots.
        /// </summary>
        private readonly int[] _pfl = new int[2];

        /// <summary>
        /// One slot array per bus, at regular minus the minimum regular of its bus type.
        /// </summary>
        private readonly List<int[]> _aflRoutingNames = new List<int[]>();
        private readonly List<int[]> _pflRoutingNames = new List<int[]>();

        /// <summary>
        /// Format per bus, at the same positions as the slot arrays.
        /// </summary>
        private readonly List<Format> _aflFormats = new List<Format>();
        private readonly List<Format> _pflFormats = new List<Format>();

        #endregion
    }
}
