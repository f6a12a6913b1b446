/*
 * Passes event source commands to the event manager. A configure value goes to FormatCommand with
 * its unique id, source id and the full arguments. A test value goes to HideForm with the two ids
 * and its On flag.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using EventCmdValueEventArgs = PRIRORA.NetworkTypes.Events.EventCmdValueEventArgs;
namespace EventManagement
{
  internal class SymbolResolver : IconResolver {
    public SymbolResolver(string applicationName, AssignerRegularity assignerRegularity, int inputCount, int outputCount, EventManager netPositiveEventManager)
      : base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.Unit_note, netPositiveEventManager) {
    }
    /// <summary>
    /// Any other value type falls through both checks and is ignored.
    /// </summary>
    protected override void Input(ValueEventArgs e) {
      if (e is ConfigureEventSourceValueEventArgs)
      {
        var args = e as ConfigureEventSourceValueEventArgs;
        this.previousCategory.FormatCommand(args.UniqueId, args.SourceUniqueId, args);
      }
      else if (e is TestEventSourceValueEventArgs)
      {
        var args = e as TestEventSourceValueEventArgs;
        this.previousCategory.HideForm(args.UniqueId, args.SourceUniqueId, args.On);
      }
    }
  }
}
