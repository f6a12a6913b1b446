/*
 * Groups the insert-related children for one named insert point of a strip. These are two red LED
 * route-status controls, the inserted effect, send and return route-name lists and an insert box.
 * The constructor creates all of them as children and keeps the routing reference and the name
 * read-only. LoadInScope binds them under two different prefixes. Most controls go under the
 * constant prefix plus the name plus ".", with the effect one level deeper under "FXImage.". The
 * insert box goes under "Insert" plus the name plus ".".
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using PRIRORA.Effects.ViewModels;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace ChannelView.ViewModels.Live.Common
{
    /// <summary>
    /// This viewmodel describes all the insert-related properties for a given i/o of a Strip.
    /// </summary>
    public class InsertPointViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Public so that other code can form the same prefix that LoadInScope uses.
        /// </summary>
        public const string ControlNamePrefix = "InsertContext";

        /// <param name="routing">A reference to the containing Strip's Routing property</param>
        /// <param name="name">Name for this insert point</param>
        public InsertPointViewModel(StripRouting routing, string name)
        {
            this.routing = routing;
            this.name = name;
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                InRouteStatus = new StringListAsLedAssignerControlViewModel(LedColourType.Red),
                OutRouteStatus = new StringListAsLedAssignerControlViewModel(LedColourType.Red),
                InsertedEffect = new InsertedEffectViewModel(),
                SendRoutes = new RouteNamesAssignerControlViewModel(),
                ReturnRoutes = new RouteNamesAssignerControlViewModel(),
                InsertBox = new InsertBoxViewModel(name)
            });
        }

        public string Name { get { return name; } }

        public string Title
        {
            // Derived from the name each time, so a name of "B" gives "Insert B".
            get { return "Insert " + Name; }
        }

        public StripRouting Routing { get { return routing; } }

        public StringListAsLedAssignerControlViewModel OutRouteStatus { get; private set; }

        public StringListAsLedAssignerControlViewModel InRouteStatus { get; private set; }

        public InsertedEffectViewModel InsertedEffect { get; private set; }

        public RouteNamesAssignerControlViewModel SendRoutes { get; private set; }

        public RouteNamesAssignerControlViewModel ReturnRoutes { get; private set; }

        public InsertBoxViewModel InsertBox { get; private set; }

        #region loading
        public void LoadInScope(AssignerScope assignerScope)
        {
            // For the name "A" this gives "InsertContextA.".
            string InsertPointNamePrefix = ControlNamePrefix + Name + ".";

            // The child scope is disposed at the end of the block. The insert box is loaded
            // afterwards from the outer scope, not from this extended one.
            using (AssignerScope childAssignerScope = assignerScope.Extend(InsertPointNamePrefix))
            {

                // The effect receives a further extension of the child scope rather than the child
                // scope itself.
                InsertedEffect.LoadInScope(childAssignerScope.Extend("FXImage."));

                childAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { OutRouteStatus, "InsertLedOut" },
                    { InRouteStatus, "InsertLedIn" },
                    { SendRoutes, "SendRoutes" },
                    { ReturnRoutes, "ReturnRoutes" }
                });
            }
            
            // For the name "A" this gives "InsertA.", which differs from the context prefix used
            // above.
            string routeNamePrefix = "Insert" + Name + ".";
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                { routeNamePrefix, InsertBox }
            });
        }
        #endregion

        private readonly StripRouting routing;
        private readonly string name;
    }
}
