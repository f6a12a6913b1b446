/*
 * Keeps two sets of five real-valued pan controls, left and right, plus one shared pan spread;
 * each control has a secondary value. The Current properties point at one set at a time. The
 * constructor routes the left set, and RouteLeftToTrimAndMetering and RouteRightToTrimAndMetering
 * swap all five references and then raise change notifications for them together. LoadInScope
 * binds both sets and the spread whatever the current routing, so routing only changes which set
 * the Current properties expose.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl
{
    public class LisaPanControlsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Left set, registered in LoadInScope under names with no side marker, such as LisaPan.
        /// </summary>
        readonly SelectableRealAssignerControlData _leftPan;
        readonly SelectableRealAssignerControlData _leftWidth;
        readonly SelectableRealAssignerControlData _leftDistance;
        readonly SelectableRealAssignerControlData _leftElevation;
        readonly SelectableRealAssignerControlData _leftAuxSend;

        /// <summary>
        /// Right set, registered with Right in the name, such as LisaRightPan.
        /// </summary>
        readonly SelectableRealAssignerControlData _rightPan;
        readonly SelectableRealAssignerControlData _rightWidth;
        readonly SelectableRealAssignerControlData _rightDistance;
        readonly SelectableRealAssignerControlData _rightElevation;
        readonly SelectableRealAssignerControlData _rightAuxSend;

        /// <summary>
        /// Always refer to the left or the right field of the same kind, never to separate
        /// instances; they are null only until the constructor's routing call.
        /// </summary>
        SelectableRealAssignerControlData _currentPan;
        SelectableRealAssignerControlData _currentWidth;
        SelectableRealAssignerControlData _currentDistance;
        SelectableRealAssignerControlData _currentElevation;
        SelectableRealAssignerControlData _currentAuxSend;

        /// <summary>
        /// Belongs to neither side, so routing never changes it.
        /// </summary>
        readonly SelectableRealAssignerControlData _panSpread;

        public LisaPanControlsViewModel()
        {
            // All eleven controls are created and registered as children in one call; the Current
            // properties are not added, since they refer to instances already added here.
            AddChildren(_leftPan = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _leftWidth = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _leftDistance = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _leftElevation = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _leftAuxSend = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _rightPan = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _rightWidth = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _rightDistance = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _rightElevation = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _rightAuxSend = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel()),
                        _panSpread = new SelectableRealAssignerControlData(false, new RealAssignerControlViewModel())
            );

            // Gives the Current properties a value before any binding reads them; without this
            // call they would stay null until a route method runs.
            RouteLeftToTrimAndMetering();
        }

        #region Implementation of LISA pan controls

        public SelectableRealAssignerControlData LeftPan { get { return _leftPan; } }
        public SelectableRealAssignerControlData LeftWidth { get { return _leftWidth; } }
        public SelectableRealAssignerControlData LeftDistance { get { return _leftDistance; } }
        public SelectableRealAssignerControlData LeftElevation { get { return _leftElevation; } }
        public SelectableRealAssignerControlData LeftAuxSend { get { return _leftAuxSend; } }

        public SelectableRealAssignerControlData RightPan { get { return _rightPan; } }
        public SelectableRealAssignerControlData RightWidth { get { return _rightWidth; } }
        public SelectableRealAssignerControlData RightDistance { get { return _rightDistance; } }
        public SelectableRealAssignerControlData RightElevation { get { return _rightElevation; } }
        public SelectableRealAssignerControlData RightAuxSend { get { return _rightAuxSend; } }

        /// <summary>
        /// The private setters raise no notification; the route methods raise it afterwards for all
        /// five at once.
        /// </summary>
        public SelectableRealAssignerControlData CurrentPan { get { return _currentPan; } private set { _currentPan = value; } }
        public SelectableRealAssignerControlData CurrentWidth { get { return _currentWidth; } private set { _currentWidth = value; } }
        public SelectableRealAssignerControlData CurrentDistance { get { return _currentDistance; } private set { _currentDistance = value; } }
        public SelectableRealAssignerControlData CurrentElevation { get { return _currentElevation; } private set { _currentElevation = value; } }
        public SelectableRealAssignerControlData CurrentAuxSend { get { return _currentAuxSend; } private set { _currentAuxSend = value; } }

        public SelectableRealAssignerControlData PanSpread { get { return _panSpread; } }

        #endregion
        /// <summary>
        /// Assigns all five references before notifying, so a listener reacting to any one
        /// notification reads Current properties that all belong to the right set.
        /// </summary>
        internal void RouteRightToTrimAndMetering()
        {
            CurrentPan = RightPan;
            CurrentWidth = RightWidth;
            CurrentDistance = RightDistance;
            CurrentElevation = RightElevation;
            CurrentAuxSend = RightAuxSend;

            // Raises PropertyChanged even when the right set was already routed, since the setters
            // do not compare values.
            OnPropertyAsChanged();
        }

        /// <summary>
        /// Same as RouteRightToTrimAndMetering but for the left set; this is the routing the
        /// constructor applies.
        /// </summary>
        internal void RouteLeftToTrimAndMetering()
        {
            CurrentPan = LeftPan;
            CurrentWidth = LeftWidth;
            CurrentDistance = LeftDistance;
            CurrentElevation = LeftElevation;
            CurrentAuxSend = LeftAuxSend;

            OnPropertyAsChanged();
        }

        /// <summary>
        /// The names are string literals, so renaming a Current property needs the matching string
        /// changed here, or bindings to it stop updating.
        /// </summary>
        void OnPropertyAsChanged()
        {
            OnPropertyChanged("CurrentPan");
            OnPropertyChanged("CurrentWidth");
            OnPropertyChanged("CurrentDistance");
            OnPropertyChanged("CurrentElevation");
            OnPropertyChanged("CurrentAuxSend");
        }

        /// <summary>
        /// Registers twenty-two entries: the eleven primary controls and the
        /// SecondaryRealValueViewModel of each, under names with a Secondary prefix.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The collection initializer uses Dictionary.Add, so a repeated key throws
            // ArgumentException; the Current properties cannot be keys here, because they would
            // repeat one side's instances.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { LeftPan, "LisaPan" },
                    { LeftWidth, "LisaWidth" },
                    { LeftDistance, "LisaDistance" },
                    { LeftElevation, "LisaElevation" },
                    { LeftAuxSend, "LisaAuxSend" },

                    { RightPan, "LisaRightPan" },
                    { RightWidth, "LisaRightWidth" },
                    { RightDistance, "LisaRightDistance" },
                    { RightElevation, "LisaRightElevation" },
                    { RightAuxSend, "LisaRightAuxSend" },

                    { PanSpread, "LisaPanSpread" },

                    { LeftPan.SecondaryRealValueViewModel, "SecondaryLisaPan" },
                    { LeftWidth.SecondaryRealValueViewModel, "SecondaryLisaWidth" },
                    { LeftDistance.SecondaryRealValueViewModel, "SecondaryLisaDistance" },
                    { LeftElevation.SecondaryRealValueViewModel, "SecondaryLisaElevation" },
                    { LeftAuxSend.SecondaryRealValueViewModel, "SecondaryLisaAuxSend" },

                    { RightPan.SecondaryRealValueViewModel, "SecondaryLisaRightPan" },
                    { RightWidth.SecondaryRealValueViewModel, "SecondaryLisaRightWidth" },
                    { RightDistance.SecondaryRealValueViewModel, "SecondaryLisaRightDistance" },
                    { RightElevation.SecondaryRealValueViewModel, "SecondaryLisaRightElevation" },
                    { RightAuxSend.SecondaryRealValueViewModel, "SecondaryLisaRightAuxSend" },

                    { PanSpread.SecondaryRealValueViewModel, "SecondaryLisaPanSpread" }

                }
            );
        }
    }
}
