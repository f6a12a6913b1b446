/*
 * Pairs two subject-range routing view models for fast routing. The one exposed as Input is fixed
 * to an output-style source point, and the one exposed as Output is fixed to an input-style
 * destination point. ConnectToServer connects both of them under fixed names.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Routing;

using TAssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;

namespace PRIRORA.ViewModel.Routing
{
    public sealed class FastRouteViewModel : UIFramework.ViewModel
    {
        /// <summary>
        /// Both fields are readonly and initialised inline, so Input and Output are never null and
        /// are never replaced during the object's lifetime.
        /// </summary>
        readonly private SubjectRangeRoutingViewModel _input =
            new SubjectRangeRoutingViewModel
            {
                IoRoutingPoint = new PRIRORA.NetworkTypes.RoutingAssignerArgs.IoRoutingPoint {IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output,RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Source}
            };
        readonly private SubjectRangeRoutingViewModel _output =
            new SubjectRangeRoutingViewModel
            {
                IoRoutingPoint = new PRIRORA.NetworkTypes.RoutingAssignerArgs.IoRoutingPoint {IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input,RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Destination}
            };

        public FastRouteViewModel()
        {
        }

        public SubjectRangeRoutingViewModel Input
        {
            get { return _input; }
        }

        public SubjectRangeRoutingViewModel Output
        {
            get { return _output; }
        }

        public void ConnectToServer()
        {
            // The names passed here identify each side on the server; Input is connected before
            // Output.
            Input.ConnectToServer("FastRouteInput");
            Output.ConnectToServer("FastRouteOutput");
        }
    }
}
