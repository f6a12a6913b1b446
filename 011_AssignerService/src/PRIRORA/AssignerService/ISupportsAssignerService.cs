using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerService
{
  /// <summary>
  /// Interface supported by the Assigner
  /// </summary>
  public interface ISupportsAssignerService
  {
    /// <summary>
    /// Inform the supporter of the AssignerService of a new subscriber instance.
    /// </summary>
    /// <param name="assignerServiceSubscriberInfo">Info about the added subscriber</param>
    void AddSubscriberInstance(AssignerServiceSubscriberInfo assignerServiceSubscriberInfo);


    /// <summary>
    /// Inform the supporter of the AssignerService of a removed subscriber instance.
    /// </summary>
    /// <param name="clientInstanceId">The instance ID of the client being removed (subscriber)</param>
    void RemoveSubscriberInstance(int clientInstanceId);


    /// <summary>
    /// Create a prox before sending a batch so that even if the assignment is removed whilst
    /// the batcher is holding the list, the proxy will be alive and messages can be returned
    /// to the subscriber against the functionHandle.
    /// </summary>
    /// <param name="clientInstanceId">The instanceId of the client.  This is to avoid renaming clients.</param>
    /// <param name="functionHandle">The functionHandle to use as the proxy prior to sending a batch.</param>
    /// <param name="functionId">The function identification for this batch</param>
    /// <returns>If non-zero then this is a handle to a control at a higher level that needs expiration.</returns>
    int CreateProxyControl(int clientInstanceId, int functionHandle, FunctionId functionId);


    /// <summary>
    /// Expire a proxy control that was created prior to sending a batch.
    /// </summary>
    /// <param name="clientInstanceId">The instanceId of the client.  This is to avoid renaming clients.</param>
    /// <param name="controlHandle">The value returned by CreateProxyControl</param>
    /// <param name="functionHandle">The function the proxy was created for</param>
    /// <param name="functionId">The function identification for this batch</param>
    void ExpireProxyControl(int clientInstanceId, int controlHandle, int functionHandle, FunctionId functionId);


    /// <summary>
    /// Handle a batch sent from a subscriber.
    /// </summary>
    /// <param name="clientInstanceId">ID of the client (allow for it to change names)</param>
    /// <param name="batch">The batch of items to handle</param>
    void HandleBatchInput(int clientInstanceId, AssignerBatchSend batch);


    /// <summary>
    /// Make an assignment for a client.
    /// </summary>
    /// <param name="clientInstanceId">The instanceId of the client.  This is to avoid renaming clients.</param>
    /// <param name="controlId">The ID of the control to assign from</param>
    /// <param name="functionId">The function descriptor for the sender (metadata etc.)</param>
    /// <param name="functionLocation">The function's index in the FunctionList (from AssignerFunctionLocationList) on the subscriber side</param>
    void MakeAssignmentForClient(int clientInstanceId, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation);


    /// <summary>
    /// Send a message Text only message about status for display
    /// </summary>
    /// <param name="message">
    /// The message to be sent in text.
    /// </param>
    void SendStatusMessage(MsgEventArgs message);
  }
}
