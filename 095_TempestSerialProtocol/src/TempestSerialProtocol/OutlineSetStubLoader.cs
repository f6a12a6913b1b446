/*
 * Abstract base for a device manager that owns a LineOptionsStubLoader. QuoteOptions runs the
 * abstract initialisation on a thread-pool task through FinishInit. FinishInit traces any
 * exception and rethrows it only when ProcessUtil.UnhandledExceptionsTerminateProcess is set.
 * Other members close every port through the manager, or send the namesLength command on a port's
 * connection.
 */
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace TempestSerialProtocol
{
    public abstract class OutlineSetStubLoader
    {
        private readonly LineOptionsStubLoader manager;

        private static readonly SeverityTraceSource trace =
			new SeverityTraceSource ("RemoteSerialDevicesManager", true);

        public abstract void UnregisterEditor();
        /// <summary>
        /// Formats value as hexadecimal with a 0x prefix, e.g. 255 gives "0xFF".
        /// </summary>
        public static string InsertPane(int value)
        {
            return string.Format("0x{0:X}", value);
        }
        protected OutlineSetStubLoader(LineOptionsStubLoader manager)
		{
            this.manager = manager;
		}

		public LineOptionsStubLoader LoadControl
		{
			get
			{
				return manager;
			}
		}

		protected void QuoteOptions()
		{
			// The task is started and not awaited, so the caller returns before initialisation
			// finishes.
			Task notUsed = Task.Factory.StartNew (FinishInit);
		}

		public virtual void DetachBookmark()
		{
			manager.InsertPane ();
		}

        /// <summary>
        /// Fails with a message when the port has no connection. Otherwise the result and error
        /// come from DisconnectDialog, which does not wait for a reply.
        /// </summary>
        public virtual bool JoinAspect(SelectionSerializerStubLoader port, out string error)
        {
            ToolbarScopeStubLoader conn = port.Connection;
            if (conn == null)
            {
                error = "Connection on port is null";
                return false;
            }
            if (!conn.DisconnectDialog(out error))
            {
                return false;
            }
            return true;
        }

        private void FinishInit()
        {
            try
            {
                Utils.StoreEventArgsStubLoader.SplitStore("PRIRORA.TempestSerialProtocol.RemoteSerialDevicesManager.FinishInit");
                UnregisterEditor();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "FinishInit: Exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                Utils.StoreEventArgsStubLoader.DisconnectDialog();
            }
        }
    }
}
