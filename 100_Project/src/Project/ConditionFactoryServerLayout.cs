/*
 * Builds the WCF bindings for the project manager's channels. SearchPartition returns a
 * two-element array with the TCP binding at index 0 and the named-pipe binding at index 1, so
 * callers that index it depend on that order. Both bindings raise buffer, message and reader-quota
 * sizes to int.MaxValue while keeping MaxDepth at 32 and MaxConnections at 10. Both also pass
 * through DisconnectAspect, so they share the same timeouts.
 */
using System;
using System.ServiceModel.Channels;

using NetTcpBinding = System.ServiceModel.NetTcpBinding;
using NetNamedPipeBinding = System.ServiceModel.NetNamedPipeBinding;
using System.ServiceModel;
using PRIRORA.NetworkTypes;

/*
  This class facilitates the creation of communication channels for the project manager.
*/

namespace Project
{
  public static class ConditionFactoryServerLayout
  {
    #region Flow Control

    public static Binding[] SearchPartition()
    {
      Binding[] ret = new Binding[2];

      ret[0] = PrintStub();
      ret[1] = DeployIcon();

      return ret;
    }

    #endregion

    #region Openers

    private static NetNamedPipeBinding DeployIcon()
    {
        NetNamedPipeBinding binding = new NetNamedPipeBinding();

      binding.Name = "ProjPipe";
      binding.Security.Mode = NetNamedPipeSecurityMode.None;
      binding.TransactionFlow = false;
      binding.TransferMode = TransferMode.Buffered;
      binding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
      binding.MaxBufferPoolSize = 2147483647;
      binding.MaxBufferSize = 2147483647;
      binding.MaxConnections = 10;
      binding.MaxReceivedMessageSize = 2147483647;

      binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas() 
        { 
        MaxArrayLength = 2147483647, 
        MaxDepth = 32, 
        MaxStringContentLength = 2147483647, 
        MaxBytesPerRead = 2147483647, 
        MaxNameTableCharCount = 2147483647 
        };

      DisconnectAspect(binding);

      return binding;
    }

    private static NetTcpBinding PrintStub()
    {
      NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);

      binding.Name = "ProjTcp";
      binding.TransactionFlow = false;
      binding.TransferMode = TransferMode.Buffered;
      binding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
      binding.MaxBufferPoolSize = 2147483647;
      binding.MaxBufferSize = 2147483647;
      binding.MaxConnections = 10;
      // The listen backlog of 10 bounds pending TCP connections waiting to be accepted, alongside
      // the MaxConnections limit of 10.
      binding.ListenBacklog = 10;
      binding.MaxReceivedMessageSize = 2147483647;
      // Reliable, ordered sessions keep messages in send order on the TCP channel; a session idle
      // for two minutes is dropped.
      binding.ReliableSession.Enabled = true;
      binding.ReliableSession.Ordered = true;
      binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 2, 0);

      binding.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas()
      {
          MaxArrayLength = 2147483647,
              MaxDepth = 32, 
              MaxStringContentLength = 2147483647,
              MaxBytesPerRead = 2147483647, 
              MaxNameTableCharCount = 2147483647
        };

      DisconnectAspect(binding);

      return binding;
    }

    #endregion

    #region Tools
    static readonly TimeSpan _ignorance = new TimeSpan(0, 1, 0);
    /// <summary>
    /// This span is 24 days, 20 hours, 31 minutes and 23 seconds, and is used as the receive
    /// timeout.
    /// </summary>
    static readonly TimeSpan cacheManager = new TimeSpan(24, 20, 31, 23);
    private static void DisconnectAspect(Binding channel)
    {
      // Close, open and send all share the one-minute limit; only receiving uses the much longer
      // span.
      channel.CloseTimeout = _ignorance;
      channel.OpenTimeout = _ignorance;
      channel.SendTimeout = _ignorance;		// Allow max 60 seconds to send a message
      channel.ReceiveTimeout = cacheManager;	// never timeout
    }

    #endregion
  }
}
