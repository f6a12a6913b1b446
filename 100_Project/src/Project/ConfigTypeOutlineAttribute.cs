/*
 * Shuts down every project item of one proxy client in a fixed sequence. BuildSteps first puts the
 * client into Idle command mode. It then issues a safe-shutdown request for each item, in reverse
 * of the order ProcessIcon returns them, waits for each completion in that same order, and finally
 * switches to RecoveryToLastActive mode. DoTheWork runs the steps one at a time and records each
 * step's user description as feedback.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class ConfigTypeOutlineAttribute : ActivatorTypeOutlineAttribute
    {
        public ConfigTypeOutlineAttribute( WorkElement parent, string description, ProxyClient proxy )
            : base( parent, description, proxy )
        {
        }

        protected override void DoTheWork()
        {
            foreach (WorkElement step in BuildSteps())
            {
                step.Run();
                // Feedback is added only after Run returns, so a step that throws records nothing
                // and no later step runs.
                FeedbackData.Add(new WorkElementStringData { StringData = step.Info.UserDescription });
            }
        }

        private IEnumerable<WorkElement> BuildSteps()
        {
            List<WorkElement> ret = new List<WorkElement>
            {
                new ClientWorkElement( this, Proxy, new CommandModeWorkRequest( Proxy.Details.TagName, CommandMode.Idle ) )
            };

            List<ProjectItemStatusData> components = ProcessIcon();
            // Reversed in place. For example, items A, B, C produce requests for C, B, A, then
            // waits for C, B, A. Every request is issued before the first wait.
            components.Reverse();

            ret.AddRange( CreateShutdownRequests( components ) );
            ret.AddRange(CreateShutdownWaits(components));
            ret.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.RecoveryToLastActive)));

            return ret;
        }

        private IEnumerable<ClientWorkElement> CreateShutdownRequests( IEnumerable<ProjectItemStatusData> items )
        {
            // ToList builds each work element once here, instead of again on every enumeration of
            // a lazy Select.
            return items.Select(CreateShutdownRequest).ToList();
        }

        private IEnumerable<ClientWorkElement> CreateShutdownWaits(IEnumerable<ProjectItemStatusData> items)
        {
            return items.Select(CreateShutdownWait).ToList();
        }

        private ClientWorkElement CreateShutdownRequest(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(item.ItemName, Proxy.Details.TagName));
        }

        private ClientWorkElement CreateShutdownWait(ProjectItemStatusData item)
        {
            return new ClientWorkElement(this, Proxy, new WaitForSafeShutdownCompletionWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
    }
}
