/*
 * Turns a signal flow into the word used in status messages: "outputs" for outgoing and "inputs"
 * for incoming.
 */
using System;
using PRIRORA.SolraLor;

namespace LiveAudioServer
{
  public static class RegistryManagerEditorSerializer
  {
    public static string ChangeProcess(this SignalFlows signalFlow)
    {
        switch (signalFlow)
        {
            case SignalFlows.Outgoing:
                return "outputs";
            case SignalFlows.Incoming:
                return "inputs";
            default:
                // Any other value, such as Unknown, throws, so callers must screen those out
                // first.
                throw new ArgumentOutOfRangeException("Only " + SignalFlows.Outgoing + " and " + SignalFlows.Incoming + " currently handled, received " + signalFlow.ToString() + " instead.");
        }
    }
  }
}
