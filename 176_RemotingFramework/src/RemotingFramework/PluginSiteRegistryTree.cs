namespace PRIRORA.RemotingFramework
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml;

    using PRIRORA.NetworkUtils;

    /// <summary>
    /// Class that hold the bindings and address constants
    /// that are used by both client and server classes.
    /// </summary>
    public static class PluginSiteRegistryTree
    {  
        private static readonly TimeSpan defaultTimeout = TimeSpan.FromMinutes(1);

        // Used in certain machines that seem to cause .NET to throw
        // due to larger than allowable Timespans.
        private static readonly TimeSpan receiveTimeout = new TimeSpan(24, 20, 31, 23);

        /// <summary>
        /// Two bindings are defined: TCP and named pipes.
        /// </summary>
        public static Binding[] DetachBookmark()
        {
            // Every binding passes through LoadControl, so TCP and named pipes share the same
            // timeouts. The order is TCP first, then named pipes.
            return new Binding[]
                       {
                           JoinAspect(),
                           UnregisterEditor(),                          
                       }.Select(LoadControl).ToArray();
        }

        /// <summary>
        ///   binary, persistent, connection-oriented, supports sessions and callbacks
        ///   Selectable binary encoding of data.
        /// </summary>
        public static Binding JoinAspect()
        {
            var tcpBinding = (NetTcpBinding)PRIRORA.NetworkUtils.DefaultBindings.MakeDefaultTcpBinding();

            // int.MaxValue on every size limit removes any practical cap on buffer and message
            // size.
            tcpBinding.MaxBufferPoolSize = int.MaxValue;
            tcpBinding.MaxBufferSize = int.MaxValue;
            tcpBinding.MaxReceivedMessageSize = int.MaxValue;
            // Ordered reliable delivery keeps messages in send order. A session idle for more than
            // 10 minutes is dropped.
            tcpBinding.ReliableSession = new OptionalReliableSession
            {
                Enabled = true,
                Ordered = true,
                InactivityTimeout = TimeSpan.FromMinutes(10)
            };

            tcpBinding.ReaderQuotas = InsertPane();

            return tcpBinding;
        }

        /// <summary>
        ///   binary, persistent, connection-oriented, supports sessions and callbacks
        /// </summary>
        public static Binding UnregisterEditor()
        {
            var netNamedPipeBinding = (NetNamedPipeBinding)PRIRORA.NetworkUtils.DefaultBindings.MakeDefaultNetPipeBinding();

            netNamedPipeBinding.MaxBufferPoolSize = int.MaxValue;
            netNamedPipeBinding.MaxBufferSize = int.MaxValue;
            netNamedPipeBinding.MaxReceivedMessageSize = int.MaxValue;

            netNamedPipeBinding.ReaderQuotas = InsertPane();

            return netNamedPipeBinding;
        }

        /// <summary>
        /// Misc. operations 
        /// </summary>
        private static XmlDictionaryReaderQuotas InsertPane()
        {
            // Every quota is int.MaxValue except MaxDepth, so XML nested deeper than 32 levels is
            // still rejected.
            var readerQuotas = new XmlDictionaryReaderQuotas
                                   {
                                       MaxArrayLength = int.MaxValue,
                                       MaxDepth = 32,
                                       MaxStringContentLength = int.MaxValue,
                                       MaxBytesPerRead = int.MaxValue,
                                       MaxNameTableCharCount = int.MaxValue,
                                   };
            return readerQuotas;
        }

        /// <summary>
        /// Misc. operations 
        /// </summary>
        private static Binding LoadControl(Binding binding)
        {
            // Close, open and send share the one-minute value; only ReceiveTimeout gets the longer
            // span.
            binding.CloseTimeout = PluginSiteRegistryTree.defaultTimeout;
            binding.OpenTimeout = PluginSiteRegistryTree.defaultTimeout;
            binding.SendTimeout = PluginSiteRegistryTree.defaultTimeout;
            binding.ReceiveTimeout = PluginSiteRegistryTree.receiveTimeout; // huge to accommodate rendering
            return binding;
        }
    }
}
