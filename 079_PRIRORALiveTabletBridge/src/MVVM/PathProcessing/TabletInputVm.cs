/*
 * Exposes the channel input controls (source selection, trim, polarity, mono modes, balance, gain,
 * pad, phantom power and related switches) as assigner control view models for the tablet. The
 * constructor creates every control, and Load binds each one by name under ChannelInput. in one
 * per-console scope at regular 1 that carries the instance prefix. Switch, real-valued and label
 * controls are bound the same way, each through a single name.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletInputVm : ContainerViewModel
    {
        /// <summary>
        /// This is the regularity of the single scope built in Load.
        /// </summary>
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        /// <summary>
        /// Passed as the scope's name prefix in Load; it is the only per-instance part of that
        /// scope, because the regularity and the regular are fixed.
        /// </summary>
        private string m_instancePrefix;

        #region Properties

        /// <summary>
        /// Source A and source B each pair an in switch with a pre-trim solo switch. The in
        /// switches bind to a PressHoldButton sub-name, and the solo switches bind to their bare
        /// names.
        /// </summary>
        public LedSwitchAssignerControlViewModel SourceAIn { get; private set; }
        public LedSwitchAssignerControlViewModel PreTrimSoloA { get; private set; }
        public LedSwitchAssignerControlViewModel SourceBIn { get; private set; }
        public LedSwitchAssignerControlViewModel PreTrimSoloB { get; private set; }
        /// <summary>
        /// Trim, Balance and Gain are real-valued controls, each paired with a label display bound
        /// under its own name: TrimLabel, BalanceDisplay and GainLabel.
        /// </summary>
        public RealAssignerControlViewModel Trim { get; private set; }
        public LabelDisplayViewModel TrimLabel { get; private set; }
        public LedSwitchAssignerControlViewModel TrimSolo { get; private set; }
        public LedSwitchAssignerControlViewModel Polarity { get; private set; }
        /// <summary>
        /// The mono and left-right reverse switches are separate assigner controls, and nothing in
        /// this class links their states.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoLeft { get; private set; }
        public LedSwitchAssignerControlViewModel MonoRight { get; private set; }
        public LedSwitchAssignerControlViewModel MonoLeftAndRight { get; private set; }
        public LedSwitchAssignerControlViewModel LeftRightReverse { get; private set; }
        public RealAssignerControlViewModel Balance { get; private set; }
        public LabelDisplayViewModel BalanceDisplay { get; private set; }
        public RealAssignerControlViewModel Gain { get; private set; }
        public LabelDisplayViewModel GainLabel { get; private set; }
        public LedSwitchAssignerControlViewModel Pad { get; private set; }
        public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }
        public LedSwitchAssignerControlViewModel GainShare { get; private set; }
        public LedSwitchAssignerControlViewModel Attention { get; private set; }
        public LedSwitchAssignerControlViewModel AttentionClearAll { get; private set; }
        public LedSwitchAssignerControlViewModel Family { get; private set; }
        public LedSwitchAssignerControlViewModel Audition { get; private set; }
        public LedSwitchAssignerControlViewModel Mic { get; private set; }
        public LedSwitchAssignerControlViewModel HpfLimiter { get; private set; }

        #endregion

        /// <summary>
        /// Every control is created here, so the properties are non-null from construction; they
        /// get their assigner names only when Load runs.
        /// </summary>
        public TabletInputVm(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;
            SourceAIn = new LedSwitchAssignerControlViewModel();
            PreTrimSoloA = new LedSwitchAssignerControlViewModel();
            SourceBIn = new LedSwitchAssignerControlViewModel();
            PreTrimSoloB = new LedSwitchAssignerControlViewModel();
            Trim = new RealAssignerControlViewModel();
            TrimLabel = new LabelDisplayViewModel();
            TrimSolo = new LedSwitchAssignerControlViewModel();
            Polarity = new LedSwitchAssignerControlViewModel();
            MonoLeft = new LedSwitchAssignerControlViewModel();
            MonoRight = new LedSwitchAssignerControlViewModel();
            MonoLeftAndRight = new LedSwitchAssignerControlViewModel();
            LeftRightReverse = new LedSwitchAssignerControlViewModel();
            Balance = new RealAssignerControlViewModel();
            BalanceDisplay = new LabelDisplayViewModel();
            Gain = new RealAssignerControlViewModel();
            GainLabel = new LabelDisplayViewModel();
            Pad = new LedSwitchAssignerControlViewModel();
            PhantomPower = new LedSwitchAssignerControlViewModel();
            GainShare = new LedSwitchAssignerControlViewModel();
            Attention = new LedSwitchAssignerControlViewModel();
            AttentionClearAll = new LedSwitchAssignerControlViewModel();
            Family = new LedSwitchAssignerControlViewModel();
            Audition = new LedSwitchAssignerControlViewModel();
            Mic = new LedSwitchAssignerControlViewModel();
            HpfLimiter = new LedSwitchAssignerControlViewModel();
        }

        public override void Load()
        {
            // The base load runs before the scope build.
            base.Load();

            // All controls sit at regular 1 of the Bridge regularity, under the instance
            // prefix.
            var baseScope = new AssignerScope
            {
                Regularity = Regularity,
                Regular = 1,
                NamePrefix = m_instancePrefix
            };

            // Keys are the controls and values are their names relative to the prefix. A control
            // listed twice makes the dictionary initializer throw ArgumentException before any
            // control is built, and a control left out of the list stays unbound.
            baseScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {SourceAIn, "ChannelInput.SourceAIn.PressHoldButton"},
                {PreTrimSoloA, "ChannelInput.PreTrimSoloA"},
                {SourceBIn, "ChannelInput.SourceBIn.PressHoldButton"},
                {PreTrimSoloB, "ChannelInput.PreTrimSoloB"},
                {Trim, "ChannelInput.Trim"},
                {TrimLabel, "ChannelInput.TrimLabel"},
                {TrimSolo, "ChannelInput.TrimSolo"},
                {Polarity,  "ChannelInput.Polarity"},
                {MonoLeft,  "ChannelInput.MonoLeft"},
                {MonoRight, "ChannelInput.MonoRight"},
                {MonoLeftAndRight,"ChannelInput.MonoLeftAndRight"},
                {LeftRightReverse,"ChannelInput.LeftRightReverse"},
                {Balance, "ChannelInput.Balance"},
                {BalanceDisplay,"ChannelInput.BalanceDisplay"},
                {Gain, "ChannelInput.Gain"},
                {GainLabel, "ChannelInput.GainLabel"},
                {Pad, "ChannelInput.Pad"},
                {PhantomPower, "ChannelInput.PhantomPower"},
                {GainShare,  "ChannelInput.GainShare"},
                {Attention, "ChannelInput.Attention"},
                {AttentionClearAll, "ChannelInput.AttentionClearAll"},
                {Family, "ChannelInput.Family"},
                {Audition,  "ChannelInput.Audition"},
                {Mic,  "ChannelInput.Mic"},
                {HpfLimiter, "ChannelInput.HpfLimiter"}
            });
        }
    }
}
