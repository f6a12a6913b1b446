/*
 * Groups the manual insert-routing controls. The constructor registers send-route, return-route
 * and insert-button children, and LoadInScope binds them to controls named with an Insert. prefix
 * in the given scope. The Name property is held separately and plays no part in loading.
 */
using System.Collections.Generic;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels
{
    public class ManualRoutingGuiViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region backing fields       
        private string name;
        private RouteNamesAssignerControlViewModel sendRoutes;
        private RouteNamesAssignerControlViewModel returnRoutes;
        private LedSwitchAssignerControlViewModel insertButton;
        #endregion

        public ManualRoutingGuiViewModel()
        {
            AddChildren(
                SendRoutes = new RouteNamesAssignerControlViewModel(),
                ReturnRoutes = new RouteNamesAssignerControlViewModel(),
                InsertButton = new LedSwitchAssignerControlViewModel());         
        }

        /// <summary>
        /// Internal and freely settable, unlike the child properties, which only the constructor
        /// assigns.
        /// </summary>
        internal string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public RouteNamesAssignerControlViewModel SendRoutes
        {
            get
            {
                return sendRoutes;
            }
            private set
            {
                sendRoutes = value;
            }
        }

        public RouteNamesAssignerControlViewModel ReturnRoutes
        {
            get
            {
                return returnRoutes;
            }
            private set
            {
                returnRoutes = value;
            }
        }

        public LedSwitchAssignerControlViewModel InsertButton
        {
            get
            {
                return insertButton;              
            }
            private set
            {
                insertButton = value;
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Builds the controls in the caller's scope as given, with no child scope of its own,
            // so any prefix or Regular comes from the caller.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {SendRoutes, "Insert.SendRoutes"},
                {ReturnRoutes, "Insert.ReturnRoutes"},
                { InsertButton, "Insert.In"}
            });
        }
    }
}
