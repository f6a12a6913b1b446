/*
 * Base trim block that builds a trim knob from -40 to +24 dB, an optional input polarity switch
 * and an optional pre-trim solo with a momentary copy, then writes the gain to the processing
 * block. ReduceForm turns the trim value into linear gain and flips its sign when polarity is
 * inverted. DisposeMenu and SaveFunction take an adder from a pool and give it back, and derived
 * blocks replace both. Solo feed queries go through lineToken, set by FormatPath, and through the
 * input index from OpenMenuItem; work on messageList takes the cancelList lock.
 */
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.MidiUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;


namespace AudioServer
{
    internal class IconSettings : BitmapSettings, TextFileToken, StreamOptions, GroupInfo, TeltanexHelper
    {
        private readonly IconInfo trimFunction;
        private readonly IconCollection polarityFunction;
        protected readonly PluginDictionary captionEnabled;

        #region Constructor


        public IconSettings(
            PRIRORA.NetworkTypes.AssignerRegularity regularity,
            int index,
            AutoSection autoSection,
            bool hasPreTrimSolo,
            bool hasInputPolarity = true,
            bool useTrimAliases = false,
            PRIRORA.NetworkTypes.LedColourType ledColour = LedColourType.Yellow)
            : base(
                regularity,
                index,
                autoSection,
                ledColour,
                false,
                false)
        {

            // ======
            // Trim
            // ======

            var trimAliases = useTrimAliases ?
                new[] { "Trim", AssignerRegularityHelper.LongLabel(regularity) + " Trim" } :
                null;

            // Trim starts at 0 dB within -40 to 24, and aliases are passed only when
            // useTrimAliases is set, otherwise null.
            StoreFunction(trimFunction = new IconInfo("Trim", regularity, index,
                0,
                new RealValueEventArgs(0),
                this,
                -40.0,
                24.0,
                0.375,
                trimAliases
                ));

            // ==============
            // Input Polarity
            // ==============

            if (hasInputPolarity)
            {
                // polarityFunction stays null when there is no polarity input, and ReduceForm then
                // treats polarity as not inverted.
                StoreFunction(polarityFunction =
                       new IconCollection("InputPolarity", regularity,
                           index,
                           0,
                           this,
                           null));
            }

            // ==========
            // Pre Trim Solo 
            // ==========

            if (hasPreTrimSolo)
            {
                // A solo priority level is given only when the HasSoloPriority option is on;
                // otherwise the value is a null nullable.
                StoreFunction(captionEnabled = new PluginDictionary(
                    "PreTrimSolo",
                    regularity,
                    index,
                    0,
                    this,
                    StandardLegends.PreTrimSoloLegends,
                    null,
                    Options.Options.HasSoloPriority ? FormType.OrderResource(regularity) : default(NetworkType.SoloPriorityLevel?)),
                    LedColourType.Green);

                // momentary version
                new LatchToMomentarySwitch("PreTrimSolo", regularity, index, 0,
                    "MomentaryPreTrimSolo");

                // The handler is attached only when the solo button exists, and it checks
                // captionEnabled against null again.
                nodeInitialized += nameInstance;
            }

            // Applies the starting gain; it does nothing if no IGainProcess block is attached yet.
            ReduceForm();
        }

        #endregion

        #region Trace Sources

        public static readonly SeverityTraceSource nameToken = new SeverityTraceSource("BusTrimBlock");

        #endregion

        #region Protected Members

        /// <summary>
        /// Trim Processing Block
        /// </summary>
        protected IGainProcess ConnectCommand
        {
            get
            {
                // Gives null when the attached block does not implement IGainProcess, and
                // ReduceForm then does nothing.
                return messageList as IGainProcess;
            }
        }

        /// <summary>
        /// Property returning related Boss Audio Processing Block
        /// </summary>
        protected ProcessBlock BuildAssistant
        {
            get
            {
                return messageList;
            }
            set
            {
                messageList = value;
            }
        }

        #endregion

        public override int NumInputs
        {
            get { return 1; }
        }

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                // Takes an adder from the shared pool while holding the lock; SaveFunction returns
                // it.
                BuildAssistant = AddCommand.Adders.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // Only an AdderProcess goes back to the pool, but the reference is cleared in
                // every case.
                if (BuildAssistant is AdderProcess adder)
                    AddCommand.Adders.Free(adder);

                BuildAssistant = null;
            }
        }

        public void ReduceForm()
        {
            lock (cancelList)
            {
                if (ConnectCommand != null)
                {
                    // dB value from knob
                    double dbGain = trimFunction.CurrentRealValue.RealValue;

                    // whether the input polarity is inverted
                    bool invertPolarity = polarityFunction != null && polarityFunction.CurrentBoolValue.BoolValue;
                    // Polarity only changes the sign: the magnitude comes from the dB value alone,
                    // so inverting at any trim setting gives the negative of the normal gain.
                    double polarityMultiplier = invertPolarity ? -1 : 1;

                    // take dB and convert it to unit gain
                    var linearGain = polarityMultiplier * ProcessingBlockUtils.DBToGain(dbGain);

                    ConnectCommand.Gain = linearGain;

                    nameToken.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        @"Updated ""{0} {1}"" Input DSP main gain with {2}dB (gain {3})",
                        Regularity,
                        Regular,
                        dbGain,
                        linearGain);
                }
            }
        }

        public void nameInstance(ProcessingBlock block, int output)
        {
            // Solo is cancelled only when the reported output equals this block's input index: 0
            // here, the DSP input number in ContextTree.
            if (captionEnabled != null && output == OpenMenuItem())
                captionEnabled.PublishConnection(false);
        }

        public virtual void FormatPath(SoloBusToFeed soloBusToFeed)
        {
            // The solo feed is stored first so that the solo button works from the new target when
            // it re-evaluates.
            lineToken = soloBusToFeed;
            captionEnabled?.NavigateActivator();
        }
        protected SoloBusToFeed lineToken;
        bool TeltanexHelper.OrderDeployment(PRIRORA.NetworkTypes.AssignerRegularity regularity, int index)
        {
            return SoloFeedHelpers.FeedsSoloBus(lineToken, regularity, index);
        }

        /// <summary>
        /// Input 0 by default; ContextTree gives the DSP input number of its selected input.
        /// </summary>
        protected virtual int OpenMenuItem()
        {
            return 0;
        }

        /// <summary>
        /// Gives null when no processing block is attached; otherwise the route of the input from
        /// OpenMenuItem, read under the lock.
        /// </summary>
        int? TeltanexHelper.QuoteConfig()
        {
            int? route = null;

            lock (cancelList)
            {
                if (messageList != null)
                {
                    route = BuildAssistant.GetInputRoute(OpenMenuItem());
                }
            }

            return route;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            captionEnabled?.NavigateActivator();
        }

        IPannerGains TeltanexHelper.NavigateMemory()
        {
            // This block supplies no panner gains.
            return null;
        }

        ProcessingBlock StreamOptions.EnableDockingPane => HostProcessingBlock;

        FormatComponent TeltanexHelper.CleanEditor => FormatComponent;
    }
}
