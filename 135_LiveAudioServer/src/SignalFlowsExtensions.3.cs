/*
 * Turns a signal flow into the lowercase word used in status messages, "outputs" or "inputs". Any
 * other value throws ArgumentOutOfRangeException.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
  public static class SignalFlowsExtensions
  {
    public static string ToDisplayName(this SignalFlows signalFlow)
    {
      switch (signalFlow)
      {
        case SignalFlows.Outputs:
          return "outputs";
        case SignalFlows.Inputs:
          return "inputs";
        default:
          throw new ArgumentOutOfRangeException("Only " + SignalFlows.Outputs + " and " + SignalFlows.Inputs +
                                                " currently handled, received " + signalFlow + " instead.");
      }
    }
  }
}
