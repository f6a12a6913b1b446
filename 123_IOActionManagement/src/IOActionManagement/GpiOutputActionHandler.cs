/*
 * Sends fired GPIO output actions to a ConditionEventArgsRegistryTree created for this handler.
 * The base OutputActionHandler calls Execute when the configured action fires, and Execute hands
 * the Message of the settings to SaveServer on the tree. Dispose disposes and drops the tree
 * before the base removes the current action.
 */
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiOutputActionHandler : OutputActionHandler
    {
        public const int ChannelCount = 12;
        private ConditionEventArgsRegistryTree gpiSelriFen;

        public GpiOutputActionHandler(int index)
        {
            // The tree gets the 1-based number, so index 2 yields 3, together with ChannelCount
            // 12.
            GpiSelriFen = new ConditionEventArgsRegistryTree(index + 1, ChannelCount);
        }

        public override bool UsesDevice
        {
            get {return true;}
        }

        private ConditionEventArgsRegistryTree GpiSelriFen
        {
            get {return gpiSelriFen;}
            set {gpiSelriFen = value;}
        }

        internal override RoutingEngine.AspectSettingsRegistryTree Device
        {
            get {return GpiSelriFen;}
        }

        protected override void Execute(OutputActionEventArgs outputActionEventArgs)
        {
            var gpoOutputActionEventArgs = outputActionEventArgs as GpioOutputActionEventArgs;
            // Reading the property into a local once means the null check and the call see the
            // same object, even if Dispose clears the field in the meantime.
            ConditionEventArgsRegistryTree selriFen = GpiSelriFen;
            if (selriFen != null)
            {
                selriFen.SaveServer(gpoOutputActionEventArgs.Message);
            }
        }

        public override bool CanProcess(OutputActionEventArgs outputActionEventArgs)
        {
            return outputActionEventArgs is GpioOutputActionEventArgs;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                ConditionEventArgsRegistryTree selriFen = GpiSelriFen;
                if (selriFen != null)
                {
                    selriFen.Dispose();
                    GpiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
