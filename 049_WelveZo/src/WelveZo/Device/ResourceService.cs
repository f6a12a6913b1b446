/*
 * Event arguments that carry one Operations.Arguments instance, exposed read-only through
 * PublishAssistant.
 */
using System;
namespace PRIRORA.WelveZo.Device {
    internal sealed class ResourceService : EventArgs {
        private readonly PRIRORA.WelveZo.Implementation.Operations.Arguments arguments;
        public ResourceService(PRIRORA.WelveZo.Implementation.Operations.Arguments arguments) {
            this.arguments = arguments;
        }
        public PRIRORA.WelveZo.Implementation.Operations.Arguments PublishAssistant => arguments;
    }
}
