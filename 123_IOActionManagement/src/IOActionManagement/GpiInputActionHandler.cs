/*
 * Connects a PageEditorRegistryTree to the input action machinery. The constructor creates the
 * tree and subscribes OnGpiInput to its currentLockAndcancelInitialized event, and each raised
 * event is passed to the base OnInputData, which decides whether the current action fires. Dispose
 * unsubscribes, disposes and drops the tree, then lets the base clear the fire handler and the
 * action.
 */
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionHandler : InputActionHandler
    {
        public const int ChannelCount = 12;
        private PageEditorRegistryTree gpiSignalDest;

        public GpiInputActionHandler(int index, InputAction.FireHandler fireHandler) :
            base(fireHandler)
        {
            // The tree gets the 1-based number, so index 0 yields 1, together with ChannelCount
            // 12.
            GpiSignalDest = new PageEditorRegistryTree(index + 1, ChannelCount);
            GpiSignalDest.currentLockAndcancelInitialized += OnGpiInput;
        }

        public override bool UsesDevice
        {
            get {return true;}
        }

        private PageEditorRegistryTree GpiSignalDest
        {
            get {return gpiSignalDest;}
            set {gpiSignalDest = value;}
        }

        internal override RoutingEngine.ProcessDesignerRegistryTree Device
        {
            get {return GpiSignalDest;}
        }

        public override bool CanProcess(InputActionEventArgs inputActionSettings)
        {
            return inputActionSettings is GpioInputActionEventArgs;
        }

        private void OnGpiInput(object sender, GpiInputEventArgs inputData)
        {
            OnInputData(inputData);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }
                // Nulling the field after disposal makes a second Dispose skip this block, and
                // unsubscribing first stops the tree from calling back into a half-disposed
                // handler.
                var signalDest = GpiSignalDest;
                if (signalDest != null)
                {
                    signalDest.currentLockAndcancelInitialized -= OnGpiInput;
                    signalDest.Dispose();
                    GpiSignalDest = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
