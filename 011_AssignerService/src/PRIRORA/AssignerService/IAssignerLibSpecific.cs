using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerService {
    /// <summary>
    /// Binaries may be different - probably better to make use of sub-class
    /// than multiple partial class files. This interface deals with the
    /// general service stuff that is implemented in different classes in each.
    /// </summary>
    public interface IAssignerLibSpecific {

        /// <summary>
        /// Adds the client to the subscriber set that display messages and returned batches are
        /// distributed to.
        /// </summary>
        void AddSubscriberInstance(AssignerServiceSubscriberInfo assignerServiceSubscriberInfo);
        void RemoveSubscriberInstance(int clientInstanceId);

            /// <summary>
            /// Called for some P4 stuff
            /// </summary>
        void InjectProxyDisplayMessage(ServerLocation serverLocation, int functionHandle, MsgEventArgs m);

            /// <summary>
            /// Called for all displays
            /// </summary>
        void InjectProxyAllDisplayMessage(ServerLocation serverLocation, int functionHandle, MsgEventArgs m);

        /// <summary>
        /// Returns a control handle, bespoke each time
        /// </summary>
        int CreateProxyControl(int clientInstanceId, int functionHandle, FunctionId functionId);

        /// <summary>
        /// Takes the same client, function handle and function id given to CreateProxyControl, plus
        /// the control handle it returned.
        /// </summary>
        void ExpireProxyControl(int clientInstanceId, int controlHandle, int functionHandle, FunctionId functionId);

        /// <summary>
        /// Input arrives from a client's one-way BatchInput call, so nothing can be reported back
        /// to the caller from here.
        /// </summary>
        void HandleBatchInput(int clientInstanceId, AssignerBatchSend batch);
        /// <summary>
        /// The client's idea of the server location is carried through so replies can be matched to
        /// the location each client believes it talks to.
        /// </summary>
        void HandleBatchDisplay(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch);

        /// <summary>
        /// This is called before proxy client is added as subcriber. It sends batch query to the Server
        /// but the return handling must also account for non-proxy clients
        /// </summary>
        void MakeAssigmentForClient(int clientInstanceId,
                                    ControlId controlId,
                                    FunctionId functionId,
                                    AssignerFunctionLocation functionLocation );



        /// <summary>
        /// Status text for the service itself, not for a function-specific display.
        /// </summary>
        void SendStatusMessage(MsgEventArgs message);
    }
}
