/*
 * Adapters from command parameters to the command bodies, plus the session delegate. Make and
 * replace derive a push flag and draw a fresh operation id; the unmake handlers ignore their
 * parameter.
 */
namespace Routing.ViewModels
{
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Routing;

    partial class ReferenceSettingsRegistryTree
    {
        private void StartOrStopSession(IManualRoutingService service)
        {
            // A null collection stops the session. Any non-null collection, including
            // SubjectCollection.Empty, starts one.
            if (this.subjects != null)
            {
                service.StartSession(this.subjects);
            }
            else
            {
                service.StopSession();
            }
        }

        private void ExecuteMakeSelectedRoutesToSubjects(object parameter)
        {
            // Push is true only when the parameter is an Operations value with the Push flag set.
            // Null or any other type gives false.
            bool setup = (parameter is RoutingAssignerArgs.Operations) && ((RoutingAssignerArgs.Operations)parameter).HasFlag(RoutingAssignerArgs.Operations.Push);
            // The id is drawn before any selection check, so an empty selection still consumes
            // one.
            this.DoMakeSelectedRoutesToSubjects(push: setup, replace: false, operationId: NextOperationId());
        }

        private void ExecuteReplaceSelectRoutesToSubjects(object parameter)
        {
            bool setup = (parameter is RoutingAssignerArgs.Operations) && ((RoutingAssignerArgs.Operations)parameter).HasFlag(RoutingAssignerArgs.Operations.Push);
            this.DoMakeSelectedRoutesToSubjects(push: setup, replace: true, operationId: NextOperationId());
        }

        private void ExecuteUnmakeSelectedRoutesToSubjects(object parameter)
        {
            this.DoUnmakeSelectedRoutesToSubjects();
        }

        private void ExecuteUnmakeAllRoutesToSubjects(object parameter)
        {
            this.DoUnmakeAllRoutesToSubjects();
        }

        private void ExecuteUnmakeAllRoutesToSelected(object parameter)
        {
            this.DoUnmakeAllRoutesToSelected();
        }
    }
}
