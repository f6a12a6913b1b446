/*
 * Receives callbacks from the startup sequencer service and hands each command to a delegate given
 * at construction, so the owning code decides what closing, beginning to close or dumping a stack
 * trace means. Reply only logs the reported application name. Because the callback behavior turns
 * off the synchronization context, WCF does not post these calls to the creating thread's context,
 * so the supplied actions run on whatever thread delivers the message.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using Binding = System.ServiceModel.Channels.Binding;

namespace SystemStartSequencerClient
{
    /// CallBack Apparatus for Startup Client
	[CallbackBehavior(UseSynchronizationContext = false)]
	class ContextSettingsPaneSite: ISystemStartSequencerCallback 
	
	{
        readonly Action closeAction;
        readonly Action printStacktraceAction;
        readonly Action beginCloseAction;
        /// <summary>
        /// The actions are stored as given; a null one throws NullReferenceException only when its
        /// callback arrives, not here.
        /// </summary>
        public ContextSettingsPaneSite( Action closeAction, Action printStacktraceAction, Action beginCloseAction)
        {
            this.closeAction = closeAction;
            this.printStacktraceAction = printStacktraceAction;
            this.beginCloseAction = beginCloseAction;

        }

        

		/// <summary>
		/// Static, so every instance writes to the same trace source, which the service's callbacks
		/// reach through Reply.
		/// </summary>
		static readonly SeverityTraceSource trace = new SeverityTraceSource("SystemStartSequencerCallbackHandler", true);

        public void Reply(string appName)
        {
            
            trace.TraceEvent(TraceEventType.Information, 0, "Reply: callback from server: {0}.", appName);
        }
        public void Close()
        {
            closeAction();
        }
        public void PrintStacktraceToLogfile()
        {
            printStacktraceAction();
        }
        public void BeginClose()
        {
            beginCloseAction();
        }

        
    }
}
