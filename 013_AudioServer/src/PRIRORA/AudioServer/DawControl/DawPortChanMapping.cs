using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.DawControl
{
  /// <summary>
  /// Converts between assigner regulars and DAW ports and channels; port numbers always lie in the
  /// DAWBUTTONS range.
  /// </summary>
  public static class DawPortChanMapping
  {
    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(@"DawPortChanMapping");
    private static readonly HashSet<AssignerRegularity> s_dawControlRegularities = new HashSet<AssignerRegularity>
    {
      AssignerRegularity.DAW,
      AssignerRegularity.DAWBUTTONS
    };

    /// <summary>
    /// True if this regularity defines the navigation of a daw control console
    /// 
    /// NOTE: This function is fairly hacky and unsatisfactory, as it hardcodes
    /// which assigner regularities correspond to the daw control console's
    /// controller. It is generally preferable to find a more explicit way to bind
    /// this information (e.g. have daw control console classes that inherit from a
    /// common base, and have a static member indicating which input range was
    /// explicitly allocated for it). However, right now there are only two
    /// regularities, and the only difference between mapping regularities on and
    /// off console is using the number of regulars on ranges, so there would be
    /// little purpose in such a more involved approach.
    /// </summary>
    public static bool IsSupportedDawControlConsoleRegularity(this AssignerRegularity regularity)
    {
      return s_dawControlRegularities.Contains(regularity);
    }

    /// <summary>
    /// DAW packs 8 regulars per port, DAWBUTTONS one per port; any other regularity is traced,
    /// asserted and treated as 1.
    /// </summary>
    public static int GetRegularsPerPort(AssignerRegularity regularity)
    {
      switch (regularity)
      {
        case AssignerRegularity.DAWBUTTONS:
          return 1;

        case AssignerRegularity.DAW:
          return 8;
      }

      int regularsPerPort = 1;
      s_trace.TraceEvent(TraceEventType.Error, 0, "GetRegularsPerPort called with non-DAW regularity {0}", regularity);
      PriroraAssert.Assert(false);
      return regularsPerPort;
    }

    public static int GetPortNum(AssignerRegularity regularity, int regular)
    {
      int regularsPerPort = GetRegularsPerPort(regularity);
      // Example for DAW: regular Min+11 gives 11/8 = 1, so port DAWBUTTONS.Min()+1, channel 3.
      int portNum = (regular - regularity.Min())/regularsPerPort + AssignerRegularity.DAWBUTTONS.Min();

      // Out-of-range results fall back to the first port so callers still receive a usable number.
      if (portNum < AssignerRegularity.DAWBUTTONS.Min() || portNum > AssignerRegularity.DAWBUTTONS.Max())
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "GetPortNum calculated invalid port number {0} from regularity {1}, regular {2}.", portNum, regularity, regular);
        portNum = AssignerRegularity.DAWBUTTONS.Min();
        PriroraAssert.Assert(false);
      }

      return portNum;
    }

    public static int GetPortChannel(AssignerRegularity regularity, int regular)
    {
      int regularsPerPort = GetRegularsPerPort(regularity);
      // A regular below Min gives a negative remainder, which the check below resets to channel 0.
      int portChannel = (regular - regularity.Min()) % regularsPerPort;

      if (portChannel < 0 || portChannel >= regularsPerPort)
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "GetPortChannel calculated invalid portChannel {0} from regularity {1}, regular {2}.", portChannel, regularity, regular);
        portChannel = 0;
        PriroraAssert.Assert(false);
      }

      return portChannel;
    }

    public static int GetRegular(AssignerRegularity regularity, int portNum, int portChannel)
    {
      int regularsPerPort = GetRegularsPerPort(regularity);
      // Inverse of the two methods above: port DAWBUTTONS.Min()+1, channel 3 on DAW gives Min+11.
      int regular = (portNum - AssignerRegularity.DAWBUTTONS.Min()) * regularsPerPort + portChannel + regularity.Min();

      if (regular < regularity.Min() || regular > regularity.Max())
      {
        s_trace.TraceEvent(TraceEventType.Error, 0, "GetRegular calculated invalid regular {0} for {1} from port {2}, portChannel {3}.", regular, regularity, portNum, portChannel);
        regular = regularity.Min();
        PriroraAssert.Assert(false);
      }

      return regular;
    }
  }
}
