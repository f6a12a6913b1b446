namespace PRIRORA.SolraLor.Remote
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml;

    /// <summary>
    /// Acts as a factory for derivatives of the <see cref="Binding"/> class.
    /// </summary>
    public static class ServiceBindingsBuilder
    {
        #region Constants

        /// <summary>
        /// The open, close and send timeout used by bindings.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);

        private static readonly TimeSpan LongReceiveTimeout = new TimeSpan(24, 20, 31, 23);

        #endregion

        #region Methods

        /// <summary>
        /// Builds an array containing all of the bindings that are supported for this service.
        /// </summary>
        /// <returns>
        /// A <see cref="Binding"/> array containing the binding classes defined by the system.
        /// </returns>
        public static Binding[] BuildBindings()
        {
            return (
                       from binding in new Binding[] { CreateNetTcpBindingWithSessionSupport(), CreateNetNamedPipeBinding() }
                       select ApplyTimeouts(binding))
                .ToArray();
        }

        /// <summary>
        /// Create a standard communications binding that supports reliable sessions.
        /// This binding centralizes all of the parameters necessary to create bindings that support sessions.
        /// (Due to the WCF configuration classes, binding configuration information cannot be derived from
        /// a common base class.)
        /// </summary>
        /// <returns>
        /// A <see cref="NetTcpBinding"/> object which supports sessions.
        /// </returns>
        private static Binding CreateNetTcpBindingWithSessionSupport()
        {
           
            var returnObject = new NetTcpBinding(SecurityMode.None);

            returnObject.TransactionFlow = false;
            returnObject.TransferMode = TransferMode.Buffered;
            returnObject.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            returnObject.MaxBufferPoolSize = System.Int32.MaxValue; // 2147483647L;
            returnObject.MaxBufferSize = Int32.MaxValue; //2147483647L;
            returnObject.MaxConnections = 10;
            returnObject.ListenBacklog = 10;
            returnObject.MaxReceivedMessageSize = System.Int32.MaxValue; //2147483647L;

            returnObject.ReliableSession.Enabled = true;
            returnObject.ReliableSession.Ordered = true;
            returnObject.ReliableSession.InactivityTimeout = new TimeSpan(0, 10, 0);

            returnObject.ReaderQuotas = CreateReaderQuotas();

            return returnObject;
        }

        /// <summary>
        /// Create a standard named pipe communications binding.
        /// (Due to the WCF configuration classes, binding configuration information cannot be derived from
        /// a common base class.)
        /// </summary>
        /// <returns>
        /// A <see cref="NetNamedPipeBinding"/> object.
        /// </returns>
        private static Binding CreateNetNamedPipeBinding()
        {
            var returnObject = new NetNamedPipeBinding();

            returnObject.Security.Mode = NetNamedPipeSecurityMode.None;
            returnObject.TransactionFlow = false;
            returnObject.TransferMode = TransferMode.Buffered;
            returnObject.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            returnObject.MaxBufferPoolSize = System.Int32.MaxValue; // 2147483647L;
            returnObject.MaxBufferSize = Int32.MaxValue; //2147483647L;
            returnObject.MaxConnections = 10;
            returnObject.MaxReceivedMessageSize = int.MaxValue; // 2147483647L;

            returnObject.ReaderQuotas = CreateReaderQuotas();

            return returnObject;
        }

        private static XmlDictionaryReaderQuotas CreateReaderQuotas()
        {
            var readerQuotas = new XmlDictionaryReaderQuotas();

            readerQuotas.MaxArrayLength = int.MaxValue;
            readerQuotas.MaxDepth = 32;
            readerQuotas.MaxStringContentLength = int.MaxValue;
            readerQuotas.MaxBytesPerRead = int.MaxValue;
            readerQuotas.MaxNameTableCharCount = int.MaxValue;

            return readerQuotas;
        }

        /// <summary>
        /// Applies the standard timeouts to a binding.
        /// </summary>
        /// <param name="binding">The binding.</param>
        /// <returns>The same binding.</returns>
        private static Binding ApplyTimeouts(Binding binding)
        {
            binding.CloseTimeout = ServiceBindingsBuilder.DefaultTimeout;
            binding.OpenTimeout = ServiceBindingsBuilder.DefaultTimeout;
            binding.SendTimeout = ServiceBindingsBuilder.DefaultTimeout;

            // it is 24 days plus
            binding.ReceiveTimeout = ServiceBindingsBuilder.LongReceiveTimeout;

            return binding;
        }

        #endregion
    }
}
