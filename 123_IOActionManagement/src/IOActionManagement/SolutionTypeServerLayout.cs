using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// A collection of IInputAction instances.
    /// </summary>
    public sealed class SolutionTypeServerLayout : BitmapLoaderServerLayout<InputAction, NodeFactoryServerLayout, InputActionEventArgs>
    {
        /// <summary>
        /// A null handler makes the factory return null, so activating any input action then throws
        /// NotSupportedException.
        /// </summary>
        private InputAction.FireHandler handlerDisposed;

        /// <summary>
        /// Gets or sets the handler.
        /// </summary>
        /// <value>The handler.</value>
        public InputAction.FireHandler InputActionFireHandler
        {
            get { return this.handlerDisposed; }
            private set { this.handlerDisposed = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionTypeServerLayout"/> class.
        /// </summary>
        /// <param name="actionsCount">The actions count.</param>
        /// <param name="inputActionFired">The input action fired handler.</param>
        public SolutionTypeServerLayout(int actionsCount, InputAction.FireHandler inputActionFired) : base(actionsCount) { this.InputActionFireHandler = inputActionFired; }

        /// <summary>
        /// Returns true if the action at the selected index is armed.
        /// If there is no action selected, false is returned.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <returns></returns>
        public bool DeployAspect(int actionIndex)
        {
            var serverLayout = this.AttachNode(actionIndex);
            // An index with no host reads as not armed rather than throwing. An index past the end
            // still throws.
            return serverLayout != null && serverLayout.UncheckMethod;
        }

        /// <summary>
        /// The mapping to use for the action at the given index.
        /// If there is no action at the given index, this method returns null.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <returns></returns>
        public PathLayoutServerLayout DisposeWindow(int actionIndex)
        {
            var serverLayout = this.AttachNode(actionIndex);
            if (serverLayout == null)
                return null;
            return serverLayout.CleanAddin;
        }

        /// <summary>
        /// Returns null instead of throwing when no handler is set. The caller turns that null into
        /// NotSupportedException.
        /// </summary>
        protected override NodeFactoryServerLayout GenerateDockingPane(int actionIndex, InputActionEventArgs actionSettings)
        {
            var handler = InputActionFireHandler;
            if (handler == null)
                return null;
            
            if (actionSettings is GpioInputActionEventArgs)
                return new DomainStackServerLayout(actionIndex, handler);
            
            if (actionSettings is MidiInputActionEventArgs)
                return new XmlFileServerLayout(actionIndex, handler);
            
            // Unlike the GPIO and MIDI hosts, the event host is not given the action index.
            if (actionSettings is EventInputActionEventArgs)
                return new IconLayoutServerLayout(handler);

            throw new NotSupportedException("Unknown input action settings type");
        }

        /// <summary>
        /// The handler is cleared before the base closes the hosts. The try/finally makes sure the
        /// base cleanup runs even if clearing fails.
        /// </summary>
        protected override void DisableWindow(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.InputActionFireHandler = null;
                }
            }
            finally
            {
                base.DisableWindow(disposing);
            }
        }
    }
}
