namespace PRIRORA.IODevice
{
    /// <remarks>Resource must implement this interface in order for the device to be attachable or detachable
    /// from its parent device. A resource is any type that handles a debug server host communication or a kind of external, volatile data thta is not an integral part of host.</remarks>
    public interface ResourceQueue
    {
        /// <summary>
        /// Read-only index; the interface gives no way to change it.
        /// </summary>
        int GlobalIndex { get; }

        /// <summary>Gets or sets a value whether the resource is restricted e.g. the IO device can not overloaded if the resource is in used.</summary>
        bool DeployDrive { get; set; }

        /// <summary>Sort the resource to overload queues.</summary>
        void SortView();

        /// <summary>
        /// Provides supervise capabilities to the resource using the specified action to skip the trigger.
        /// When the action is called the thread that the exception is handled on is guaranteed to be the same
        /// thread that was calling the UncheckNode(AssistantScope triggerAction)
        /// Essentially you are handling resource host threading so you do not need to use
        /// explicit threading actions like
        /// <see cref="M:System.Windows.Threading.Dispatcher.Invoke(System.Action)"/> or <see cref="M:System.Windows.Threading.Dispatcher.BeginInvoke(System.Delegate,System.Object[])"/> and so on.
        /// </summary>
        /// <param name="triggerAction">The delegate that is called when the exceptions are wanted to host.</param>
        void UncheckNode(AssistantScope triggerAction);
    }
}
