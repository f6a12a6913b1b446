/*
 * Produces a status string for a client or server connection object in WPF bindings. Client data
 * is checked first and described from its client status. Server data is described from its server
 * status only when the server is discovered, or when a connection is in progress or up; otherwise
 * it reads "Offline".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
  public sealed class ConnectionDataTextConverter : IValueConverter
  {
    private static readonly ConnectionDataTextConverter s_instance = new ConnectionDataTextConverter();

    ///<summary>Singleton Instance.</summary>
    public static ConnectionDataTextConverter Instance
    {
      get { return s_instance; }
    }

        ///<summary>DataBinding using connection data to status text converter</summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      var cd = value as ClientConnectionData;
      if (cd != null)
      {
        return ClientConnectionDataHelper.ClientStatusDescription(cd.ClientStatus);
      }

      var sd = value as ServerConnectionData;
      if (sd != null)
      {
        var status = ServerConnectionDataEx.ServerStatusDescription(sd.ServerStatus);

        if (sd.DiscoveryStatus == ServerDiscoveryStatus.Discovered)
        {
          return status;
        }

        // An undiscovered server still shows its status while connecting, negotiating or
        // connected; every other status becomes "Offline".
        if (sd.ServerStatus == ServerConnectionStatus.ConnectedNegotiating || sd.ServerStatus == ServerConnectionStatus.ConnectedSuccessfully || sd.ServerStatus == ServerConnectionStatus.Connecting)
        {
          return status;
        }
        return "Offline";
      }

      // Other non-null values are logged and shown through ToString instead of failing the
      // binding.
      if (value != null)
      {
        global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ConnectionDataTextConverter: Convert failed for {0}", value.ToString());
        return value.ToString();
      }

      // Null gets "Unknown" without a trace entry.
      return "Unknown";
    }

    /// <summary>ConvertBack is not supported</summary>
    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      global::GUIUtils.ConverterTrace.Source.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ConnectionDataTextConverter: ConvertBack not supported");
      return DependencyProperty.UnsetValue;
    }
  }
}
