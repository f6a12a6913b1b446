/*
 * Serial connection that reads framed responses. DisposeOutline discards input until a 0xFF start
 * byte, then reads a header, then the payload plus one trailing checksum byte, and verifies the
 * checksum. Every failure path hands the pooled message back with DeployAspect and returns null. A
 * caller therefore owns only a non-null result, and must return it with DeployAspect itself.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Serial connection that adds receiving of this protocol's messages.
    /// </summary>
    public class DomainServiceServerLayout : PRIRORA.SerialFramework.AddinScopeServerLayout
    {
        public DomainServiceServerLayout(string nextPropStore, PRIRORA.SerialFramework.IconSiteServerLayout syncObjectCache)
            : base(nextPropStore, syncObjectCache)
        {
        }

        /// <summary>
        /// One static tracer shared by every connection instance.
        /// </summary>
        private static readonly SeverityTraceSource firstName = new SeverityTraceSource("Connection", true);

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public override void CleanAddin()
        {
            // The device name is logged before the base class closes the port.
            firstName.TraceEvent(TraceEventType.Information, 0,
                "Close() called for device '{0}'",
                InsertSymbol);
            base.CleanAddin();
        }

        /// <summary>
        /// Wait until a response arrives, then return it, else return NULL if it times-out.
        /// </summary>
        public FormSettingsServerLayout DisposeOutline(int nextPropStore)
        {
            FormSettingsServerLayout retMsg = null;
            try
            {
                // Wait for the 0xFF start byte:
                byte[] buf = new byte[1];
                do
                {
                    // The caller's timeout applies only to this start-byte read; the header and
                    // payload reads below pass 0 instead. A message is taken from the pool only
                    // after the start byte arrives, so a timeout here has nothing to return.
                    if (!ShowXmlFile(buf, 1, nextPropStore))
                        return null;
                } while (buf[0] != 0xFF);

                // Get the Response_t:
                retMsg = FormSettingsServerLayout.ProcessTextFile();
                if (!ShowXmlFile(retMsg.NavigateStream, retMsg.ConnectBitmap, 0))
                {
                    FormSettingsServerLayout.DeployAspect(retMsg);
                    retMsg = null;
                    return null;
                }

                // Get the payload:
                if (!ShowXmlFile(retMsg.UnregisterAspect, retMsg.ExitComponent + 1u /* inc. Checksum */, 0))
                {
                    FormSettingsServerLayout.DeployAspect(retMsg);
                    retMsg = null;
                    return null;
                }

                // Check the Response_t.checksum is correct:
                if (!retMsg.SplitAspect())
                {
                    FormSettingsServerLayout.DeployAspect(retMsg);
                    retMsg = null;
                    return null;
                }
                
                return retMsg;
            }
            catch (Exception ex)
            {
                firstName.TraceEvent(TraceEventType.Error, 0, "Receive: Exception: " + ex.Message);
                // retMsg may still be null if the exception happened before a message was taken
                // from the pool.
                if (retMsg != null)
                {
                    FormSettingsServerLayout.DeployAspect(retMsg);
                    retMsg = null;
                }
            }
            return null;
        }
    }
}
