/*
 * View model for the details of one mix-minus bus. The constructor creates Select and RouteIn
 * switches, name and path-number labels, a subtractive-routing LED and a backfeed-owner label, all
 * as children. LoadInScope builds the first five in a scope extended with "MixMinusDetails." and
 * the backfeed label in one extended with "MixMinus.", both with Index set to Number. It then
 * passes PathLabelsMonitor the regularities that have backfeed control. BackfeedOwner exposes the
 * regularity control held inside the backfeed label.
 */
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using PRIRORA.UIConfig;
using PRIRORA.SetupMenu.ViewModels.Broadcast.Options;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using UIFramework_Assigner = PRIRORA.UIFramework.Assigner.RegularityRegularAssignerControlViewModel;




namespace PRIRORA.ViewModel.Channel
{
    public class MixMinusBusDetailsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public MixMinusBusDetailsViewModel()
        {
            // Children are created here, so every control property is non-null before LoadInScope
            // runs. The backfeed label receives "BackfeedOwner." and "----" as its constructor
            // arguments.
            AddChildren(new UIFramework.ViewModel[] {
                Select = new LedSwitchAssignerControlViewModel(),
                RouteIn = new LedSwitchAssignerControlViewModel(),
                Name = new LabelDisplayViewModel(),
                PathNumber = new LabelDisplayViewModel(),
                RoutesSubtractively = new LedAssignerControlViewModel(),
                BackfeedOwnerLabel = new RegularityRegularLabellingViewModel("BackfeedOwner.","----")
            });
            
        }

        /// <summary>
        /// Computed once, when the type is initialised, from every regularity in
        /// PathRegularityConfig.AllPathRegularities for which HasBackfeedControl is true. Each
        /// LoadInScope call passes this same array to PathLabelsMonitor.
        /// </summary>
        private static readonly AssignerRegularity[] _backfeedOwnerRegularities = PathRegularityConfig.AllPathRegularities.Where(regularity => PathRegularityConfig.HasBackfeedControl(regularity)).ToArray();

        #region Properties

        /// <summary>
        /// Select
        /// </summary>
        private LedSwitchAssignerControlViewModel _Select;
        public LedSwitchAssignerControlViewModel Select { get => _Select; private set => _Select = value; }

        /// <summary>
        /// RouteIn.
        /// </summary>
        private LedSwitchAssignerControlViewModel _RouteIn;
        public LedSwitchAssignerControlViewModel RouteIn { get => _RouteIn; private set => _RouteIn = value; }

        /// <summary>
        /// Name
        /// </summary>
        private LabelDisplayViewModel _Name;
        public LabelDisplayViewModel Name { get => _Name; private set => _Name = value; }

        /// <summary>
        /// Path Number
        /// </summary>
        private LabelDisplayViewModel _PathNumber;
        public LabelDisplayViewModel PathNumber { get => _PathNumber; private set => _PathNumber = value; }

        /// <summary>
        /// RoutesSubtractively Indicator
        /// </summary>
        private LedAssignerControlViewModel _RoutesSubtractively;
        public LedAssignerControlViewModel RoutesSubtractively { get => _RoutesSubtractively; private set => _RoutesSubtractively = value; }

        private RegularityRegularLabellingViewModel _BackfeedOwnerLabel;
        /// <summary>
        /// Unlike the other properties, this setter is internal, so code in the same assembly can
        /// replace the label. BackfeedOwner reads through whichever label is current.
        /// </summary>
        public RegularityRegularLabellingViewModel BackfeedOwnerLabel { get => _BackfeedOwnerLabel; internal set => _BackfeedOwnerLabel = value; }
        public UIFramework_Assigner BackfeedOwner => BackfeedOwnerLabel.RegularityRegular;
        #endregion

        #region Load In Scope

        private int _Number;
		public int Number { get => _Number; set => _Number = value; }

		public void LoadInScope(AssignerScope assignerScope)
		{
            using (AssignerScope MixMinusBusDetailsAssignerScope = assignerScope.Extend("MixMinusDetails."))
            {
                MixMinusBusDetailsAssignerScope.Index = Number;
                MixMinusBusDetailsAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
                {
                    {Select,"Select" },  {RouteIn, "RouteIn" }, {Name, "Name"}, {PathNumber, "PathNumber"},{RoutesSubtractively,"RoutesSubtractively" }
                }
                );
            }

            // This second scope is extended from the parent scope, not from the details scope, and
            // gets the same Index. The backfeed label then loads itself in it instead of going
            // through BuildAssignerControls.
            using (AssignerScope subScope = assignerScope.Extend("MixMinus."))
            {
                subScope.Index = Number;
                BackfeedOwnerLabel.LoadInScope(subScope);
            }

            PathLabelsMonitor.MonitorRegularities(_backfeedOwnerRegularities);
		}

        public void ToggleRouteIn()
        {
            RouteIn.SendPress();
        }
        
        #endregion
    }
}
