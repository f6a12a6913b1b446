using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// This class encapsulates all the functionaly for launching a blocking modal dialog and tracking the state of blocking dialog.
    /// This ensures that any time the MD (Modal dialog) controller asks for one, a blocking dialog window will be showing.
    /// This class maintains its own internal state to track if a blocking dialog window is already showing and
    /// important this class is multi-thread safe.  It doesn't matter if serveral threads simultaneously ask this class to open
    /// a blocking dialog, only one window will ever be displayed. 
    /// A single call to CloseAnyBlockingDialog closes the blocking dialog window, no matter how many times
    /// TryOpenBlockingDialog was called before.
    /// </summary>
	public class BlockingDialogLauncher
	{
        /// <summary>
        /// Holds the id returned by ShowDialog while this launcher's blocking dialog is up; null
        /// means none is open, which is the only state in which a new one is requested.
        /// </summary>
        private Guid? m_nameToken;
        private readonly object m_syncObject = new object();

        public BlockingDialogLauncher()
        {
        }

        /// <summary>
        /// Used to launch the blocking dialog window and ensures it stays displayed until the "CloseAnyBlockingDialog" method is called.
        /// It keeps track of the blocking dialog window state, so calling this method when it is already displayed is a NOOP.
        /// </summary>
        /// <param name="message">Message to display on the blocking window</param>
		public void TryOpenBlockingDialog(string message)
        {
            // The check and the assignment of m_nameToken must happen under one lock, otherwise
            // two threads could both see null and each request a dialog.
            lock (m_syncObject)
            {
                // only launch a blocking dialog window if not already showing
                if (m_nameToken == null)
                {
                    // Targets the apps from SetupMenuAppComponents with system-wide scope, so the
                    // window appears beyond the local network group.
                    RequestData requestData = new RequestData(DialogType.BlockingOperation, message, "Please wait", NetworkDisplayScope.SystemWide, RequestData.SetupMenuAppComponents());
                    m_nameToken = Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(requestData);
                }
            }
        }

        /// <summary>
        /// Makes a blocking dialog window go away.  See class comment above for usage info.
        /// </summary>
        public void CloseAnyBlockingDialog()
        {
            // Shares the lock with TryOpenBlockingDialog so a close cannot interleave with an open
            // that has not yet stored its token.
            lock (m_syncObject)
            {
                // if a blocking dialog is showing, close it
                if (m_nameToken != null)
                {
                    // tell the MD controller the blocking dialog sould go away
                    Singleton<ModalDialog>.Instance.DialogManager.HideDialog((Guid)m_nameToken);
                    // update our tracking state
                    m_nameToken = null;
                }
            }
        }
    }
}
