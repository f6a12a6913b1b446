/*
 * Builds the solo meter view models: two solo buses, each with a gain encoder, a set-to-0 dB
 * button, mute and clear switches, and an output selector with one select button per solo channel.
 * SoloMetersViewModel creates both buses with NumOfSoloChannels, and each bus creates its own
 * output selector, which creates one SoloOutputViewModel per channel. LoadInScope runs top-down
 * through the same tree: each bus binds its four controls under a prefix made from the enum name,
 * then hands the caller's scope to its output selector, whose channels each bind one button under
 * that same prefix. The constructors create every control before LoadInScope can reach it.
 */
namespace PRIRORA.ViewModel.SoloMeters
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;

    /// <summary> A view model to represent a solo meter input channel. </summary>    
    public class SoloBusViewModel
        :   ContainerViewModel,
            ILoadsInAssignerScope
    {
        public enum SoloBus
        {
            /// <summary>
            /// This Description text is what GetSoloBusHeaderName returns, so it becomes the bus
            /// header label and the start of the output selector header.
            /// </summary>
            [Description("SOLO A")]
            SoloA,

            [Description("SOLO B")]
            SoloB
        }


        /// <summary>
        /// The bus identity drives both the header text and the assigner name prefix for every
        /// control this bus owns.
        /// </summary>
        readonly SoloBus bus;
        readonly string headerLabelText;

        readonly RealAssignerControlViewModel gainValue;
        readonly LedSwitchAssignerControlViewModel setGainTo0dBButton;
        readonly LedSwitchAssignerControlViewModel mute;
        readonly LedSwitchAssignerControlViewModel clear;
        readonly SoloOutputSelectorViewModel outputSelectorViewModel;


        // ---------------------------------------------------------------------------
       
        public SoloBusViewModel(SoloBus soloBus, int numOfSoloChannels)
        {
            this.bus = soloBus;

            this.headerLabelText = GetSoloBusHeaderName(soloBus);            

            // Each field is assigned inside the call, so the fields and the children passed to
            // AddChildren are the same instances.
            this.AddChildren(
                this.gainValue = new RealAssignerControlViewModel(),
                this.setGainTo0dBButton = new LedSwitchAssignerControlViewModel(),                
                this.mute = new LedSwitchAssignerControlViewModel(),
                this.clear = new LedSwitchAssignerControlViewModel(),
                this.outputSelectorViewModel = new SoloOutputSelectorViewModel(soloBus, numOfSoloChannels)
            );
        }

        // ---------------------------------------------------------------------------

        /// <summary> Gets the name of the solo bus header from it's Description. </summary>        
        public static string GetSoloBusHeaderName(SoloBus bus)
        {
            // Uses the enum member's Description attribute, e.g. SoloA gives "SOLO A".
            return bus.ToDescription();
        }

        // ---------------------------------------------------------------------------

        /// <summary> Gets the name of the control prefix. </summary>        
        public static string GetSoloBusControlPrefix(SoloBus bus)
        {
            // Uses the enum member name rather than its Description, e.g. SoloB gives "SoloB.";
            // the bus and its output buttons share this prefix, so they are named in the same
            // group.
            return bus.ToString() + ".";
        }

        // ---------------------------------------------------------------------------

        /// <summary> Gets the bus type this model represents. </summary>        
        public SoloBus Bus { get { return this.bus; } }
        
        // ---------------------------------------------------------------------------
        
        public string HeaderLabelText { get { return this.headerLabelText; } }

        public RealAssignerControlViewModel GainValue { get { return this.gainValue; } }

        public LedSwitchAssignerControlViewModel SetGainTo0dBButton { get { return this.setGainTo0dBButton; } }

        public LedSwitchAssignerControlViewModel Mute { get { return this.mute; } }

        public LedSwitchAssignerControlViewModel Clear { get { return this.clear; } }

        public SoloOutputSelectorViewModel OutputSelectorViewModel { get { return this.outputSelectorViewModel; } }

        // ---------------------------------------------------------------------------

        /// <summary> Loads the controls in the specified assigner scope. </summary>        
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Builds a fresh scope instead of extending the caller's: regularity NotSet and
            // Regular 1, with only Index taken from the caller; the using block disposes it once
            // the controls are built.
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.NotSet,
                Regular = 1,
                Index = assignerScope.Index,
                NamePrefix = GetSoloBusControlPrefix(this.bus),
            })
            {
                // Each value is appended to the prefix to form the control name, e.g. the gain of
                // bus A becomes "SoloA.Encoder.Position".
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {                    
                    { this.GainValue, "Encoder.Position" },
                    { this.SetGainTo0dBButton, "Encoder.SetTo0dB" },
                    { this.Mute, "Encoder.Switch" },
                    { this.Clear, "ClearSwitch" }
                });
            }

            // Runs after the using block, so the output selector receives the caller's scope, not
            // the disposed local one.
            this.OutputSelectorViewModel.LoadInScope(assignerScope);
        }
    }

    /// <summary> A view model for the solo meters. </summary>    
    public class SoloMetersViewModel
        : ViewModel,
        ILoadsInAssignerScope
    {
        /// <summary>
        /// Each bus gets this many output channels, so the two buses hold six channel select
        /// buttons in all.
        /// </summary>
        public const int NumOfSoloChannels = 3;

        ReadOnlyCollection<SoloBusViewModel> soloBusses;

        ///-----------------------------------------------------------------------------

        public SoloMetersViewModel()
        {                   
            // The order here fixes the order of SoloBusses, and so SoloA is loaded before SoloB.
            this.SoloBusses = new ReadOnlyCollection<SoloBusViewModel>(
                new SoloBusViewModel[]
                {
                    new SoloBusViewModel(SoloBusViewModel.SoloBus.SoloA, NumOfSoloChannels),
                    new SoloBusViewModel(SoloBusViewModel.SoloBus.SoloB, NumOfSoloChannels)
                });
        }


        // ---------------------------------------------------------------------------

        public ReadOnlyCollection<SoloBusViewModel> SoloBusses
        {
            get { return this.soloBusses; }
            private set { this.soloBusses = value; }
        }


        // ---------------------------------------------------------------------------

        /// <summary> Loads the controls in the specified assigner scope. </summary>        
        public void LoadInScope(AssignerScope assignerScope)
        {
            foreach (var solobus in this.SoloBusses)
                solobus.LoadInScope(assignerScope);
        }


        // ---------------------------------------------------------------------------
    }


    /// <summary> A view model for the solo meter output selector. </summary>
    public class SoloOutputSelectorViewModel
        : ViewModel,
        ILoadsInAssignerScope
    {
        const string outputSelectText = " OUTPUT SELECT";
        readonly string headerLabelText;
        ReadOnlyCollection<SoloOutputViewModel> soloChannels;

        ///-----------------------------------------------------------------------------

        public SoloOutputSelectorViewModel(SoloBusViewModel.SoloBus soloBus, int numOfSoloChannels)
        {
            // e.g. SoloA gives "SOLO A OUTPUT SELECT".
            this.headerLabelText = SoloBusViewModel.GetSoloBusHeaderName(soloBus) + outputSelectText;

            var soloChannels = new SoloOutputViewModel[numOfSoloChannels];
            // Channel numbers run from 1 to numOfSoloChannels while array slots run from 0, so
            // with 3 channels slots 0, 1 and 2 hold channels 1, 2 and 3; a count of zero leaves an
            // empty collection.
            for (int i = 1; i <= numOfSoloChannels; ++i)
            {
                soloChannels[i - 1] = new SoloOutputViewModel(soloBus, i);
            }
            // Wrapped read-only so the set of channels is fixed after construction.
            this.SoloChannels = new ReadOnlyCollection<SoloOutputViewModel>(soloChannels);
        }



        // ---------------------------------------------------------------------------

        public string HeaderLabelText { get { return this.headerLabelText; } }


        // ---------------------------------------------------------------------------

        public ReadOnlyCollection<SoloOutputViewModel> SoloChannels
        {
            get { return this.soloChannels; }
            private set { this.soloChannels = value; }
        }

        /// <summary> Loads the controls in the specified assigner scope. </summary>        
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Loads the channels in ascending channel-number order.
            foreach (var outpChannel in this.SoloChannels)
                outpChannel.LoadInScope(assignerScope);
        }
    }


    /// <summary> A view model to represent an output channel option. </summary>    
    public class SoloOutputViewModel
        : ViewModel,
        ILoadsInAssignerScope
    {
        readonly SoloBusViewModel.SoloBus associatedBus;
        /// <summary>
        /// One-based channel number, used as the assigner index of this channel's button.
        /// </summary>
        readonly int channelNumber;
        readonly LedSwitchAssignerControlViewModel channelSelectButton;

        
        // ---------------------------------------------------------------------------

        public SoloOutputViewModel(SoloBusViewModel.SoloBus associatedBus, int channelNumber)
        {
            this.associatedBus = associatedBus;
            this.channelNumber = channelNumber;
            this.channelSelectButton = new LedSwitchAssignerControlViewModel();
        }

        
        // ---------------------------------------------------------------------------

        public LedSwitchAssignerControlViewModel ChannelSelectButton { get { return this.channelSelectButton; } }


        // ---------------------------------------------------------------------------

        /// <summary> Loads the controls in the specified assigner scope. </summary>        
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each button is named "OutputSelector" under its bus prefix, with the channel number
            // as the index, so the three buttons of bus A all share the name
            // "SoloA.OutputSelector" and differ only by index 1, 2 or 3.
            this.ChannelSelectButton.BuildAssignerControl(new AssignerScope
            {
                Regularity = AssignerRegularity.NotSet,
                Regular = 1,
                Index = this.channelNumber,
                NamePrefix = SoloBusViewModel.GetSoloBusControlPrefix(this.associatedBus),
            }, "OutputSelector");
        }


        // ---------------------------------------------------------------------------
    }
}
