/*
 * Builds the two WCF bindings the project service is hosted on: a NetTcpBinding and a
 * NetNamedPipeBinding, which GetBinding returns in that order. Each starts from the platform
 * defaults, raises its buffer and message size limits to Int32.MaxValue, and sets reader quotas to
 * maximum except for a depth of 32. AdjustBinding then applies the shared timeouts. New binding
 * objects are created on every call.
 */
using System;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;

using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.ProjectLib
{
    public static class ServiceBinding
    {
        #region Static methods

        /// <summary>
        /// One minute, used for the open, close and send timeouts.
        /// </summary>
        static readonly TimeSpan RecSessionTimeOut = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Used only as ReceiveTimeout: 24 days, 20 hours, 31 minutes and 23 seconds.
        /// </summary>
        static readonly TimeSpan RecMessageTimeOut = new TimeSpan(24, 20, 31, 23);

        public static Binding[] GetBinding()
        {
            return new Binding[] { GetMyTcpBinding(), GetMyIpcBinding() };
        }

        static private NetNamedPipeBinding GetMyIpcBinding()
        {
            var pipe = (NetNamedPipeBinding) DefaultBindings.MakeDefaultNetPipeBinding();

            pipe.Name = "ProjPipe";
            // 0x7fffffff is Int32.MaxValue, so every size limit on this binding is the same
            // maximum.
            pipe.MaxBufferPoolSize = 0x7fffffff;
            pipe.MaxBufferSize = Int32.MaxValue;
            pipe.MaxReceivedMessageSize = 0x7fffffff;
            pipe.ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxArrayLength = Int32.MaxValue,
                    MaxDepth = 32,
                    MaxStringContentLength = Int32.MaxValue,
                    MaxBytesPerRead = Int32.MaxValue,
                    MaxNameTableCharCount = Int32.MaxValue,
                };
            AdjustBinding(pipe);

            return pipe;
        }

        static private NetTcpBinding GetMyTcpBinding()
        {

            var tcpbind = (NetTcpBinding) DefaultBindings.MakeDefaultTcpBinding();
            tcpbind.Name = "ProjTcp";
            tcpbind.MaxBufferPoolSize = 2147483647;
            tcpbind.MaxBufferSize = int.MaxValue;
            tcpbind.MaxReceivedMessageSize = 2147483647;
            if (tcpbind.ReliableSession != null) // as DefaultBindings: Mono's binding has none
            {
                // When a reliable session is present, it is enabled and ordered, and it drops
                // after ten minutes without activity.
                tcpbind.ReliableSession.Enabled = true;
                tcpbind.ReliableSession.Ordered = true;
                tcpbind.ReliableSession.InactivityTimeout = TimeSpan.FromMinutes(10);
            }
            tcpbind.ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxArrayLength = Int32.MaxValue,
                    MaxDepth = 32,
                    MaxStringContentLength = Int32.MaxValue,
                    MaxBytesPerRead = Int32.MaxValue,
                    MaxNameTableCharCount = Int32.MaxValue,
                    
                };
            AdjustBinding(tcpbind);

            return tcpbind;
        }

        #endregion Static methods

        /// <summary>
        /// Open, close and send get one minute each, so they fail fast, while ReceiveTimeout gets
        /// the far longer span.
        /// </summary>
        private static void AdjustBinding(Binding r)
        {
            r.CloseTimeout = ServiceBinding.RecSessionTimeOut;
            r.OpenTimeout = ServiceBinding.RecSessionTimeOut;
            r.SendTimeout = ServiceBinding.RecSessionTimeOut;
            r.ReceiveTimeout = ServiceBinding.RecMessageTimeOut;
        }
    }
}
