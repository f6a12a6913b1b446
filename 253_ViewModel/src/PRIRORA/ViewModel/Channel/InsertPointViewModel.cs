/*
 * Groups the controls of one channel insert point and binds them to assigner controls. The
 * children are a title, in and out route LEDs, the inserted effect, send and return route name
 * lists, an insert switch and an insert box. The constructor creates each child once and registers
 * it with the container. LoadInScope then binds the children under scope names built from Name, so
 * Name has to be set before loading. A null Name concatenates as empty and drops the
 * distinguishing part of the prefix.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public class InsertPointViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Leading part of the scope for the effect display and route controls; with Name "2" the
        /// scope becomes "InsertContext2.".
        /// </summary>
        public const string ControlNamePrefix = "InsertContext";
        private string name;
        private LabelDisplayViewModel nameLabel;
        private LedAssignerControlViewModel outRouteStatus;
        private LedAssignerControlViewModel inRouteStatus;
        private InsertedEffectViewModel insertedEffect;
        private RouteNamesAssignerControlViewModel sendRoutes;
        private RouteNamesAssignerControlViewModel returnRoutes;
        private LedSwitchAssignerControlViewModel insertButton;
        private InsertBoxViewModel insertBox;

        public InsertPointViewModel()
        {
            AddChildren(
                Title = new LabelDisplayViewModel(),
                InRouteStatus = new LedAssignerControlViewModel(),
                OutRouteStatus = new LedAssignerControlViewModel(),
                InsertedEffect = new InsertedEffectViewModel(),
                SendRoutes = new RouteNamesAssignerControlViewModel(),
                ReturnRoutes = new RouteNamesAssignerControlViewModel(),
                InsertButton = new LedSwitchAssignerControlViewModel(),
                InsertBox = new InsertBoxViewModel());
        }

        /// <summary>
        /// Identifies this insert point inside the assigner scope names; it is not a bound control
        /// and raises no change notification.
        /// </summary>
        internal string Name
        {
            get { return name; }
            set { name = value; }
        }

        public LabelDisplayViewModel Title
        {
            get { return nameLabel; }
            private set { nameLabel = value; }
        }

        public LedAssignerControlViewModel OutRouteStatus
        {
            get { return outRouteStatus; }
            private set { outRouteStatus = value; }
        }

        public LedAssignerControlViewModel InRouteStatus
        {
            get { return inRouteStatus; }
            private set { inRouteStatus = value; }
        }

        public InsertedEffectViewModel InsertedEffect
        {
            get { return insertedEffect; }
            private set { insertedEffect = value; }
        }

        public RouteNamesAssignerControlViewModel SendRoutes
        {
            get { return sendRoutes; }
            private set { sendRoutes = value; }
        }

        public RouteNamesAssignerControlViewModel ReturnRoutes
        {
            get { return returnRoutes; }
            private set { returnRoutes = value; }
        }

        public LedSwitchAssignerControlViewModel InsertButton
        {
            get { return insertButton; }
            private set { insertButton = value; }
        }

        public InsertBoxViewModel InsertBox
        {
            get { return insertBox; }
            private set { insertBox = value; }
        }

        /// <summary>
        /// Binds the children in three groups. Under ControlNamePrefix + Name + "." the effect
        /// loads one level deeper, under "FXImage.", and five display controls bind by fixed names.
        /// Under "Insert" + Name + "." the switch binds, and the insert box loads under that same
        /// prefix. Example: Name "3" gives "InsertContext3.FXImage." for the effect and "Insert3."
        /// for both the button and the box.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            var fxImageScope = ControlNamePrefix + Name + ".";
            // Each child scope is disposed when its block ends; the insert box is loaded
            // afterwards through the parent scope by ExtendAndLoad, reusing the same "Insert"
            // prefix string.
            using (var childScope = assignerScope.Extend(fxImageScope))
            {
                InsertedEffect.LoadInScope(childScope.Extend("FXImage."));
                childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                     {
                                                         { Title, "TitleName"},
                                                         { OutRouteStatus, "InsertLedOut"},
                                                         { InRouteStatus, "InsertLedIn"},
                                                         { SendRoutes, "SendRoutes" },
                                                         { ReturnRoutes, "ReturnRoutes" }
                                                     });
            }
            var insRouteScope = "Insert" + Name + ".";
            using (var childScope = assignerScope.Extend(insRouteScope))
            {
                childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                     {
                                                         { InsertButton, "InsertButton"}
                                                     });
            }

            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                                            {
                                                {insRouteScope, InsertBox },
                                            });
        }
    }
}
