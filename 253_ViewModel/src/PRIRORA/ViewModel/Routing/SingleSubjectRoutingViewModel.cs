/*
 * Routes one subject. A RegularityDisplayNumberViewModel holds the regularity, display number and
 * index given to SetRoutingProperties, and its ArgumentsChanged event reruns the queries. When
 * subjects are requested, those values and SubjectRoutingPoint form a single RoutingSubject,
 * unless the routing point's IoStyle is None. Enabled and display-number checks both depend on
 * that same argument holder.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.ViewModel.Routing
{
    public class SingleSubjectRoutingViewModel : RoutingSubjectRoutingViewModel
    {
        private readonly RegularityDisplayNumberViewModel valuesAndactiveNames = new RegularityDisplayNumberViewModel();

        public SingleSubjectRoutingViewModel(PRIRORA.Routing.ViewModels.IServiceClientContextProvider contextProvider,
                                            GroupingMode subjectsGroupingMode = GroupingMode.Physical,
                                            IProvidesRoutingPointLabel routingPointLabelProvider = null
                                            )
            : base(new QueryResultsTreeViewModel(RoutingAssignerArgs.IoStyle.None), contextProvider, subjectsGroupingMode, routingPointLabelProvider)

        {
            // Each change of the stored routing arguments reruns the queries through this handler.
            valuesAndactiveNames.ArgumentsChanged += JoinLineAndAddCommand;
        }

        public void SetRoutingProperties(AssignerRegularity regularity, int regular, int index)
        {
            // A negative regular value fails this assertion before it reaches the argument holder.
            PriroraAssert.Assert(regular >= 0);
            valuesAndactiveNames.SetArguments(regularity, regular, index);
        }

        private Subject OrderSymbolAndAddCommand()
        {
            // Reads the holder's current values, so the subject matches the latest
            // SetRoutingProperties call.
            return new RoutingSubject(valuesAndactiveNames.Regularity,
                valuesAndactiveNames.DisplayNumber,
                valuesAndactiveNames.Index,
                SubjectRoutingPoint);
        }

        public override IPicksQueryResults GetQueryResultsPicker()
        {
            return new SingleSubjectResultPicker(this);
        }
        public override SubjectStyle SubjectStyle { get { return SubjectStyle.Single; } }

        public override bool Enabled
        {
            get
            {
                // Disabled whenever the stored arguments are invalid, even if the base would
                // enable it.
                return base.Enabled && valuesAndactiveNames.ArgumentsAreValid;
            }
        }

        protected override SubjectCollection GetSubjects()
        {
            var ioStyle = SubjectRoutingPoint.IoStyle;
            // With IoStyle None there is no subject to route, so an empty collection is returned.
            if (ioStyle == RoutingAssignerArgs.IoStyle.None) return SubjectCollection.Empty;
            return new SubjectCollection(OrderSymbolAndAddCommand(), ioStyle, 0);
        }

        protected override bool ValidateDisplayNumber(int displayNumber)
        {
            return valuesAndactiveNames.ValidateDisplayNumber(displayNumber);
        }

        private void JoinLineAndAddCommand(object nameToken, EventArgs reasonCount)
        {
            // The sender and event arguments are ignored; any argument change simply reruns all
            // queries.
            ReRunQueries();
        }
    }
}
