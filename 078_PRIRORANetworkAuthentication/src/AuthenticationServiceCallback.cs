/*
 * Implements the callback contract on the client side: it answers version and status probes and
 * passes disconnect requests to the NetworkAuthenticationClient singleton. ConcurrencyMode.Single
 * makes WCF deliver these callbacks one at a time.
 */
using System;
using System.ServiceModel;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkAuthentication
{
    /// <summary>
    /// This class implements the callback service that will be called by 
    /// AuthenticationService
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single)]
    class AuthenticationServiceCallback : IAuthenticationServiceCallback
    {
        public const int CurrentVersion = 1;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AuthenticationServiceCallback");

        public int AuthenticationCallbackVersion()
        {
            return CurrentVersion;
        }

        public void PleaseDisconnect(string ipAddress, string networkComponentType)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("AuthenticationServiceCallback.PleaseDisconnect");
                // Any exception is only traced and never reaches the service, whatever
                // ProcessUtil.UnhandledExceptionsTerminateProcess says.
                NetworkAuthenticationClient.Instance.HandlePleaseDisconnect(ipAddress, networkComponentType);
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"PleaseDisconnect: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public string CheckStatus(string ipAddress, string networkComponentType)
        {
            // Ignores both arguments and always reports the same fixed string.
            return "Status OK";
        }
    }

    public class DisconnectEventArgs : EventArgs
    {
        public string IpAddress { get; set; }
    }
}
