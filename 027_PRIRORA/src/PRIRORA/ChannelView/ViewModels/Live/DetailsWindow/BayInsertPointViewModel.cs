/*
 * Gathers the controls of one named bay insert point: the constructor builds send and return route
 * lists, an insert switch and an insert box, and registers all four as children. The name is kept
 * for Name and is also handed to the insert box. LoadInScope opens no scope of its own. The caller
 * passes one in, the three route and switch controls are bound in it under fixed names, and then
 * the insert box is loaded through ExtendAndLoad.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    using UIFramework.Assigner;
    using ViewModel.Channel;

    public class BayInsertPointViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region fields

        readonly string name;

        #endregion

        #region constructor

        public BayInsertPointViewModel(string name)
        {
            this.name = name;

            AddChildren(
                SendRoutes = new RouteNamesAssignerControlViewModel(),
                ReturnRoutes = new RouteNamesAssignerControlViewModel(),
                InsertButton = new LedSwitchAssignerControlViewModel(),
                InsertBox = new InsertBoxViewModel((name))
            );
        }

        #endregion

        #region properties

        internal string Name { get { return this.name; } }

        public RouteNamesAssignerControlViewModel SendRoutes { get; private set; }

        public RouteNamesAssignerControlViewModel ReturnRoutes { get; private set; }

        public LedSwitchAssignerControlViewModel InsertButton { get; private set; }

        public InsertBoxViewModel InsertBox { get; private set; }

        #endregion

        #region loading methods
        
        /// <summary>
        /// The controls are bound before the insert box is loaded, and any prefix they need must
        /// already be on the scope passed in.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
            {
                {SendRoutes, "SendRoutes"},
                {ReturnRoutes, "ReturnRoutes"},
                {InsertButton, "InsertButton"}
            });

            assignerScope.ExtendAndLoad(new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope>()
            {
                {"", InsertBox}
            });
        }
        #endregion
    }
}
