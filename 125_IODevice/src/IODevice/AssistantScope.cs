namespace PRIRORA.IODevice {
    
    /// <summary>Encapsulates a method to be used for IO device supervision.</summary>
    /// <param name="element">The device resource on which the action is performed.</param>
    /// <param name="status">True if the actions are performed from external trigger e.g. the action that notified the element was called using method <see cref="M:IODevice.ResourceQueue.UncheckNode">UncheckNode(AssistantScope triggerAction)</see>.</param>
    public delegate void AssistantScope(ResourceQueue element, bool status);
}
