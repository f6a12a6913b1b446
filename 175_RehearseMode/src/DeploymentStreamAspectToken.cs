/*
 * Makes assignments through the global Assigner. PublishClient builds a function ID from the
 * command and assigns it to a client with fixed location arguments. BatchBuildTemplate assigns the
 * shared NoFunction ID to every client in ViewResolverAspectToken.SortPlugin and takes the
 * location arguments from the control.
 */
namespace RehearseMode
{
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    internal sealed class DeploymentStreamAspectToken
    {
        private readonly ControlAspectToken control;

        public DeploymentStreamAspectToken(ControlAspectToken control)
        {
            this.control = control;
        }

        private static readonly FunctionId NoFunction = new FunctionId("No Function", (AssignerRegularity)23, 0, 0);

        private static FunctionId ToFunctionId(CommandTreeAspectToken command)
        {
            // Only the regularity and the regular number come from the command; the name is a
            // static field and the last argument is 0.
            return new FunctionId(EmulatorListAspectToken.uriHandle, command.Regularity, command.Regular, 0);
        }

        public void PublishClient(ViewResolverAspectToken client, CommandTreeAspectToken command)
        {
            Assigner.TheAssigner.AssignById(client.ExitXmlFile, (AssignerControlLocation)2, ToFunctionId(command), (AssignerFunctionLocation)2);
        }

        public void BatchBuildTemplate()
        {
            // Logged once for the whole batch, not once per client.
            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "AssignAllSlotsToNoFunction");
            foreach (ViewResolverAspectToken client in ViewResolverAspectToken.SortPlugin)
            {
                this.AssignToNoFunction(client);
            }
        }

        private void AssignToNoFunction(ViewResolverAspectToken client)
        {
            Assigner.TheAssigner.AssignById(client.ExitXmlFile, this.control.ExitXmlFile, DeploymentStreamAspectToken.NoFunction, this.control.SearchComponent);
        }
    }
}
