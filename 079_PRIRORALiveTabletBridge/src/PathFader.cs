/*
 * A view model for one fader strip. The constructor creates the name, channel and format labels,
 * the mute, solo, input and selection switches, the gain control, the colour LED and the meter,
 * and adds them as children. Load then builds an AssignerScope from the regularity, regular and
 * name prefix, loads the children against that scope, and binds each child to its control name.
 * UpdateMeterData copies the meter's current levels into MeterData for binding.
 */
using System.Collections.Generic;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TabletBridge;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge
{
    public class PathFader : ContainerViewModel
    {
        protected AssignerRegularity m_regularity;
        protected int m_faderRegular;
        protected string m_instancePrefix;

        public LedSwitchAssignerControlViewModel MuteSelected { get; private set; }
        public LedSwitchAssignerControlViewModel Solo { get; private set; }
        public SelectableRealAssignerControlData FaderGain { get; set; }
        public LabelDisplayViewModel PathName { get; private set; }
        public LabelDisplayViewModel ChannelType { get; private set; }
        public LabelDisplayViewModel ChannelNo { get; private set; }
        public LabelDisplayViewModel Format { get; private set; }
        public LedAssignerControlViewModel PathColour { get; private set; }
        public LedSwitchAssignerControlViewModel PathIn { get; private set; }

        public LedSwitchAssignerControlViewModel SelectionButton { get; private set; }

        /// <summary>
        /// Backing array for MeterData. Only UpdateMeterData replaces it.
        /// </summary>
        private double[] m_meterData;
        public double[] MeterData  
        {
            get => m_meterData;
            // The setter raises the change notification on every assignment, even when the array
            // passed in is the same one.
            private set
            {
                m_meterData = value;
                OnPropertyChanged("MeterData");
            }
        }

        public TabletMeteredSignalFillLevelVm Meter { get; private set; }

        public PathFader(string instPrefix)
        {
            // The fader starts at the console's regular 1, where its "PathFader" groups list it; the
            // fields are protected so derived strips can change them before Load builds the scope.
            m_regularity = AssignerRegularity.PerConsole;
            m_faderRegular = 1;

            // The trailing dot ends the prefix. For example, "Strip3." becomes
            // "Strip3.PathFader.".
            m_instancePrefix = instPrefix + "PathFader.";

            AddChildren(PathName = new LabelDisplayViewModel(),
                MuteSelected = new LedSwitchAssignerControlViewModel(),
                Solo = new LedSwitchAssignerControlViewModel(),
                PathIn = new LedSwitchAssignerControlViewModel(),
                FaderGain = new SelectableRealAssignerControlData(false),
                PathColour = new LedAssignerControlViewModel(),
                Meter = new TabletMeteredSignalFillLevelVm(),
                ChannelType = new LabelDisplayViewModel(),
                ChannelNo = new LabelDisplayViewModel(),
                Format = new LabelDisplayViewModel(),
                SelectionButton = new LedSwitchAssignerControlViewModel());
        }

        public override void Load()
        {
            base.Load();

            var scope =
                new AssignerScope
                {
                    Regularity = m_regularity,
                    Regular = m_faderRegular,
                    NamePrefix = m_instancePrefix
                };

            // Children are loaded against the scope first; only then does the dictionary below
            // bind each one to a name within it.
            LoadAllScopedChildren(scope);

            // Each child maps to its control name under the scope prefix. Several names differ
            // from the property names: MuteSelected uses "Mute", PathIn uses "In", FaderGain uses
            // "Gain" and SelectionButton uses "SelectedBarButton".
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { PathName, "PathName" },
                { MuteSelected, "Mute" },
                { Solo, "Solo" },
                { PathIn, "In" },
                { FaderGain, "Gain" },
                { PathColour, "PathColour" },
                { Meter, "Meter" },
                { ChannelType, "ChannelType" },
                { ChannelNo, "ChannelNo" },
                { Format, "Format" },
                { SelectionButton, "SelectedBarButton" }
            });
        }

        /// <summary>
        /// MeterData changes only when this is called. Each call replaces the whole array with a
        /// fresh read from the meter and raises a notification.
        /// </summary>
        public void UpdateMeterData()
        {
            MeterData = Meter.GetMeterLevelsAsDoubleArray();
        }
    }
}
