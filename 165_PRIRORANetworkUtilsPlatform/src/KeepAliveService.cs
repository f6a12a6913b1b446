using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Note that this class has a shared interface with StatusService which can be used on the console, but
    /// we will use the KeepAliveService on the server side to avoid confusion as the service functions are identical.
    /// </summary>
    public class KeepAliveService : IKeepAlive
    {
        private const int CurrentKeepAliveVersion = 1;

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkUtils.KeepAliveService");

        public event EventHandler<KeepAliveReceivedEventArgs> KeepAliveReceived;

        /// <summary>
        /// This class is passed in the KeepAliveReceived event
        /// </summary>
        public class KeepAliveReceivedEventArgs : EventArgs
        {
            public KeepAliveReceivedEventArgs(string message, string ipAddress)
            {
                KeepAliveMessage = message;
                SenderIpAddress = ipAddress;
            }

            /// <summary>
            /// We need the caller's IP address as the service also acts like a status service.
            /// </summary>
            public string SenderIpAddress { get; }

            public string KeepAliveMessage { get; }
        }

        /// <summary>
        /// We need the caller's IP address as the service also acts like a status service.
        /// </summary>
        protected string GetCallersIpAddress()
        {
            string ipAddress = null;

            MessageProperties properties = OperationContext.Current.IncomingMessageProperties;

            if ((properties != null) && properties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                RemoteEndpointMessageProperty endpointProperty =
                    properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

                if (endpointProperty != null)
                {
                    ipAddress = endpointProperty.Address;
                }
            }

            if (ipAddress == null && OperationContext.Current.Channel.RemoteAddress != null)
            {
                // Mono's net.tcp transport sets no RemoteEndpointMessageProperty; there the
                // channel's remote address is the caller's socket address.
                ipAddress = OperationContext.Current.Channel.RemoteAddress.Uri.Host;
            }

            return ipAddress;
        }

        protected string GetCallersScheme()
        {
            string scheme = null;

            MessageProperties properties = OperationContext.Current.IncomingMessageProperties;

            if (properties != null)
            {
                Uri via = properties.Via;

                if (via != null)
                {
                    scheme = via.Scheme;
                }
            }

            return scheme;
        }

        public int KeepAliveVersion()
        {
            return CurrentKeepAliveVersion;
        }

        /// <summary>
        /// This is a diagnostic interface and implies no special connection status:
        /// the interface allows a remote caller to determine if its connection is alive.
        /// This enables the caller to ensure that a response to an earlier SEARCH
        /// is still valid. Note that responses to SEARCH messages expire in seconds.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        string IKeepAlive.KeepAlive(string message)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("KeepAliveService.KeepAlive");

                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "KeepAlive: received \"{0}\" from {1}", message, GetCallersIpAddress());
                }

                KeepAliveReceived?.Invoke(this, new KeepAliveReceivedEventArgs(message, GetCallersIpAddress()));

                return $"Keep alive reply sent from {GetType().Name} {Singleton<HostNetworkInfo>.Instance.GetMainOrLoopbackIpAddress()}";
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, String.Format("KeepAlive: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return "Got an error processing KeepAlive";
        }

        /// <summary>
        /// This is a diagnostic interface and implies no special connection status:
        /// the interface allows a remote caller to determine if its connection is alive.
        /// This enables the caller to ensure that a response to an earlier SEARCH
        /// is still valid. Note that responses to SEARCH messages expire in seconds.
        /// </summary>
        /// <param name="message"></param>
        void IKeepAlive.OneWayKeepAlive(string message)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("KeepAliveService.OneWayKeepAlive");

                if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, "OneWayKeepAlive: received \"{0}\" from {1}", message, GetCallersIpAddress());
                }

                KeepAliveReceived?.Invoke(this, new KeepAliveReceivedEventArgs(message, GetCallersIpAddress()));
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, String.Format("OneWayKeepAlive: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }}
