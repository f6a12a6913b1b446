/*
 * Exposes the controls of one talkback input section: family, switches such as mic, pad, polarity
 * and filter, and gain and trim values with their displays. The constructor creates every control
 * and adds it as a child. LoadInScope binds each control by prefixed name in a copy of the given
 * scope, then loads the scoped children with the scope it was given.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public sealed class TalkbackNetIoInputViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Ends in a dot when built by TalkbackInputsViewModel, so "TalkbackA." plus "Gain" gives
        /// "TalkbackA.Gain".
        /// </summary>
        private string _prefix;
        private EnumAssignerControlViewModel<Families> _family;
        private LedSwitchAssignerControlViewModel _inOut;
        private LedSwitchAssignerControlViewModel _phantomPower;
        private LedSwitchAssignerControlViewModel _pad;
        private LedSwitchAssignerControlViewModel _highSensitivity;
        private LedSwitchAssignerControlViewModel _hpfIn;
        private RealAssignerControlViewModel _gain;
        private LabelDisplayViewModel _gainDisplay;
        public TalkbackNetIoInputViewModel(string prefix)
        {
            _prefix = prefix;
            // Eighteen controls are created here and each one needs a matching name in
            // LoadInScope. A control added here without a name there stays unbound.
            AddChildren(
                Family = new EnumAssignerControlViewModel<Families>(),
                Mic = new LedSwitchAssignerControlViewModel(),
                Limiter = new LedSwitchAssignerControlViewModel(),
                Audition = new LedSwitchAssignerControlViewModel(),
                InOut = new LedSwitchAssignerControlViewModel(),
                PhantomPower = new LedSwitchAssignerControlViewModel(),
                Pad = new LedSwitchAssignerControlViewModel(),
                HighSensitivity = new LedSwitchAssignerControlViewModel(),
                HpfIn = new LedSwitchAssignerControlViewModel(),
                Gain = new RealAssignerControlViewModel(),
                GainDisplay = new LabelDisplayViewModel(),
                AttentionClearAll = new LedSwitchAssignerControlViewModel(),
                Attention = new LedSwitchAssignerControlViewModel(),
                Polarity = new LedSwitchAssignerControlViewModel(),
                GainShare = new LedSwitchAssignerControlViewModel(),
                TrimSolo = new LedSwitchAssignerControlViewModel(),
                Trim = new RealAssignerControlViewModel(),
                TrimDisplay = new LabelDisplayViewModel()
            );
        }

        public EnumAssignerControlViewModel<Families> Family
        {
            get { return _family; }
            private set { _family = value; }
        }

        public LedSwitchAssignerControlViewModel InOut
        {
            get { return _inOut; }
            private set { _inOut = value; }
        }

        public LedSwitchAssignerControlViewModel PhantomPower
        {
            get { return _phantomPower; }
            private set { _phantomPower = value; }
        }

        public LedSwitchAssignerControlViewModel Pad
        {
            get { return _pad; }
            private set { _pad = value; }
        }

        public LedSwitchAssignerControlViewModel HighSensitivity
        {
            get { return _highSensitivity; }
            private set { _highSensitivity = value; }
        }

        public LedSwitchAssignerControlViewModel HpfIn
        {
            get { return _hpfIn; }
            private set { _hpfIn = value; }
        }

        public RealAssignerControlViewModel Gain
        {
            get { return _gain; }
            private set { _gain = value; }
        }

        public LabelDisplayViewModel GainDisplay
        {
            get { return _gainDisplay; }
            private set { _gainDisplay = value; }
        }

        /// <summary>
        /// These auto-properties are set only by the constructor, just like the field-backed
        /// properties above.
        /// </summary>
        public LedSwitchAssignerControlViewModel AttentionClearAll { get; private set; }

        public LedSwitchAssignerControlViewModel Attention { get; private set; }

        public LedSwitchAssignerControlViewModel Polarity { get; private set; }

        public LedSwitchAssignerControlViewModel GainShare { get; private set; }

        public LedSwitchAssignerControlViewModel TrimSolo { get; private set; }

        public RealAssignerControlViewModel Trim { get; private set; }

        public LabelDisplayViewModel TrimDisplay { get; private set; }

        public LedSwitchAssignerControlViewModel Mic { get; private set; }

        public LedSwitchAssignerControlViewModel Limiter { get; private set; }

        public LedSwitchAssignerControlViewModel Audition { get; private set; }

        /// <summary>
        /// The controls are built in the copy, but LoadAllScopedChildren is handed the caller's
        /// scope.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            using (var assigner = new AssignerScope(assignerScope))
            {
                // The keys are the control instances, so adding the same instance twice makes the
                // dictionary initializer throw an ArgumentException.
                assigner.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    {Family, _prefix + "Family"},
                    {Mic, _prefix + "Mic"},
                    {Limiter, _prefix + "Limiter"},
                    {Audition, _prefix + "Audition"},
                    {InOut, _prefix + "InOut"},
                    {PhantomPower, _prefix + "PhantomPower"},
                    {Pad, _prefix + "Pad"},
                    {HighSensitivity, _prefix + "HighSensitivity"},
                    {HpfIn, _prefix + "HpfIn"},
                    {Gain, _prefix + "Gain"},
                    {GainDisplay, _prefix + "GainDisplay"},
                    {AttentionClearAll, _prefix + "AttentionClearAll"},
                    {Attention, _prefix + "Attention"},
                    {Polarity, _prefix + "Polarity"},
                    {GainShare, _prefix + "GainShare"},
                    {TrimSolo, _prefix + "TrimSolo"},
                    {Trim, _prefix + "Trim"},
                    {TrimDisplay, _prefix + "TrimDisplay"}
                });

                LoadAllScopedChildren(assignerScope);
            }
        }
    }
}
