/*
 * Holds the control view models for an external sound-object panel. There is an enable switch,
 * four real-valued controls that each carry a secondary value, a sound object name, three delay
 * switches, and one switch per entry in AllValidDbSoundscapeMappingArea.MappingAreas. The
 * constructor creates every control and registers it as a child. LoadInScope then binds each
 * control to the assigner under a fixed name, and binds the mapping area switches on a cloned
 * scope indexed by each area's integer value. Any change to a mapping area switch recomputes
 * ActiveMappingAreaLegend from the switches that are lit.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl
{
    public class DbSoundscapeViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Long function legend of the lit mapping area switch, exposed through
        /// ActiveMappingAreaLegend so bindings refresh when it changes.
        /// </summary>
        string _activeMappingAreaLegend;
        readonly LedSwitchAssignerControlViewModel _soundObjectControlEnable;
        readonly SelectableRealAssignerControlData _soundObjectXPosition;
        readonly SelectableRealAssignerControlData _soundObjectYPosition;
        readonly SelectableRealAssignerControlData _soundObjectSpread;
        readonly SelectableRealAssignerControlData _soundObjectEnspaceSend;
        ValueDisplayStringViewModel _soundObjectName;
        LedSwitchAssignerControlViewModel _soundObjectDelayOff;
        LedSwitchAssignerControlViewModel _soundObjectDelayTight;
        LedSwitchAssignerControlViewModel _soundObjectDelayFull;
        ICommand _clearSoundObjectNameCommand;
        /// <summary>
        /// One switch per mapping area, in the enumeration order of
        /// AllValidDbSoundscapeMappingArea.MappingAreas; LoadInScope pairs areas with switches by
        /// position, so this order must stay as built.
        /// </summary>
        readonly ObservableCollection<LedSwitchAssignerControlViewModel> _soundscapeMappingAreas;

        public DbSoundscapeViewModel()
        {
            // Goes through the private setter while the field is still null, so the setter stores
            // the value and raises PropertyChanged; the legend starts as an empty string rather
            // than null.
            ActiveMappingAreaLegend = string.Empty;

            // Each control is created inside the argument list, so the stored field or property
            // and the registered child are the same instance; the name and delay switches go
            // through their property setters, the rest through readonly fields.
            AddChildren
                (
                    _soundObjectControlEnable = new LedSwitchAssignerControlViewModel(),
                    _soundObjectXPosition = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                    _soundObjectYPosition = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                    SoundObjectName = new ValueDisplayStringViewModel(),
                    _soundObjectSpread = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                    _soundObjectEnspaceSend = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                    SoundObjectDelayOff = new LedSwitchAssignerControlViewModel(),
                    SoundObjectDelayTight = new LedSwitchAssignerControlViewModel(),
                    SoundObjectDelayFull = new LedSwitchAssignerControlViewModel()
                );

            #region Soundscape mapping areas

            _soundscapeMappingAreas = new ObservableCollection<LedSwitchAssignerControlViewModel>();

            foreach (var dbSoundscapeMappingArea in AllValidDbSoundscapeMappingArea.MappingAreas)
            {
                var dbSoundscapeMappingAreaVm = new LedSwitchAssignerControlViewModel();

                // Every switch shares this handler: on any change it scans all switches and copies
                // the legend of each lit one. With several lit, the last in list order wins. With
                // none lit, the previous legend stays.
                dbSoundscapeMappingAreaVm.BoolLedStateChanged += (sender, args) =>
                {
                    foreach (var vm in SoundscapeMappingAreas)
                    {
                        if (vm.BoolLedState)
                        {
                            ActiveMappingAreaLegend = vm.LongFunctionLegend;
                        }
                    }
                };
                // Added both to the bound collection and as a child; the position in this
                // collection is what LoadInScope later uses to find the switch for each area.
                SoundscapeMappingAreas.Add(dbSoundscapeMappingAreaVm);

                AddChildren(dbSoundscapeMappingAreaVm);
            }

            #endregion

            // Only the execute delegate is set, and the handler ignores the command parameter.
            ClearSoundObjectNameCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteClearSoundObjectNameCommand
            };
        }

        public string DbSoundscapeBannerImageName { get { return "Banner_d_b_soundscape_Control.png"; } }

        #region Setting properties

        #region LedSwitches

        public LedSwitchAssignerControlViewModel ControlEnable { get { return _soundObjectControlEnable; } }

        #endregion

        #region Value selectors

        public SelectableRealAssignerControlData XPosition { get { return _soundObjectXPosition; } }
        public SelectableRealAssignerControlData YPosition { get { return _soundObjectYPosition; } }
        public SelectableRealAssignerControlData Spread { get { return _soundObjectSpread; } }
        public SelectableRealAssignerControlData EnspaceSend { get { return _soundObjectEnspaceSend; } }

        #endregion

        #region Text controls

        public ValueDisplayStringViewModel SoundObjectName
        {
            get { return _soundObjectName; }
            set { _soundObjectName = value; }
        }

        #endregion

        #region Set Led Switches

        public LedSwitchAssignerControlViewModel SoundObjectDelayOff
        {
            get { return _soundObjectDelayOff; }
            set { _soundObjectDelayOff = value; }
        }

        public LedSwitchAssignerControlViewModel SoundObjectDelayTight
        {
            get { return _soundObjectDelayTight; }
            set { _soundObjectDelayTight = value; }
        }

        public LedSwitchAssignerControlViewModel SoundObjectDelayFull
        {
            get { return _soundObjectDelayFull; }
            set { _soundObjectDelayFull = value; }
        }

        #endregion

        public ICommand ClearSoundObjectNameCommand { get { return _clearSoundObjectNameCommand; } protected set { _clearSoundObjectNameCommand = value; } }

        #region Soundscape mapping

        /// <summary>
        /// The setter ignores equal values, so repeated handler runs that find the same lit switch
        /// raise no PropertyChanged.
        /// </summary>
        public string ActiveMappingAreaLegend
        {
            get { return _activeMappingAreaLegend; }
            private set
            {
                if (_activeMappingAreaLegend == value)
                {
                    return;
                }
                _activeMappingAreaLegend = value;
                OnPropertyChanged(nameof(ActiveMappingAreaLegend));
            }
        }
        public ObservableCollection<LedSwitchAssignerControlViewModel> SoundscapeMappingAreas
        {
            get { return _soundscapeMappingAreas; }
        }
        #endregion

        #endregion

        /// <summary>
        /// Binds every fixed control to the assigner by name, then each mapping area switch; each
        /// primary value and its SecondaryRealValueViewModel are bound under separate names.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The collection initializer calls Dictionary.Add, so every key must be a different
            // instance, or ArgumentException is thrown before any control is built.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { ControlEnable, "SoundObjectControlEnable" },

                { XPosition, "DbSoundscapeSoundObjectXPosition" },
                { XPosition.SecondaryRealValueViewModel, "SecondaryDbSoundscapeSoundObjectXPosition" },
                { YPosition, "DbSoundscapeSoundObjectYPosition" },
                { YPosition.SecondaryRealValueViewModel, "SecondaryDbSoundscapeSoundObjectYPosition" },

                { SoundObjectName, "DbSoundscapeSoundObjectName" },

                { Spread, "DbSoundscapeSoundObjectSpread" },
                { Spread.SecondaryRealValueViewModel, "SecondaryDbSoundscapeSoundObjectSpread" },
                { EnspaceSend, "DbSoundscapeSoundObjectEnspaceSend" },
                { EnspaceSend.SecondaryRealValueViewModel, "SecondaryDbSoundscapeSoundObjectEnspaceSend" },

                { SoundObjectDelayOff, "DbSoundscapeSoundObjectDelayOff" },
                { SoundObjectDelayTight, "DbSoundscapeSoundObjectDelayTight" },
                { SoundObjectDelayFull, "DbSoundscapeSoundObjectDelayFull" },
            }
            );

            // The mapping area switches are built on a clone, so the Index set below is changed on
            // the copy and not on the scope the caller passed in.
            var colourScope = (AssignerScope) assignerScope.Clone();

            #region Soundscape mapping control

            // Count of mapping area switches
            var count = 0;
            foreach (var dbSoundscapeMappingArea in AllValidDbSoundscapeMappingArea.MappingAreas)
            {
                // Index is the area's integer value, not its position. For example, if the third
                // area had value 5, SoundscapeMappingAreas[2] would be built with Index 5. The
                // position comes from count, which matches only because the constructor enumerated
                // MappingAreas in this same order.
                var offsetIndex = (int) dbSoundscapeMappingArea;
                colourScope.Index = offsetIndex;

                colourScope.BuildAssignerControl(SoundscapeMappingAreas[count], "SoundscapeMappingAreaControl");
                count++;
            }
            #endregion
        }

        /// <summary>
        /// Puts the name text back to its default through ResetTextToDefault; the parameter is
        /// unused.
        /// </summary>
        void ExecuteClearSoundObjectNameCommand(object parameter)
        {
            SoundObjectName.ResetTextToDefault();
        }
    }
}
