/*
 * An IconResolver shown as AuthenticModel that adds no input handling and passes its name,
 * regularity, counts and event manager to the base unchanged.
 */
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using EventModuleSettingsValueEventArgs = PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs;
using ModuleValueEventArgs = PRIRORA.NetworkTypes.Events.ModuleValueEventArgs;
namespace EventManagement {
	internal class FileQueue : IconResolver {
		public FileQueue(string applicationName, AssignerRegularity assignerRegularity, int inputCount, int outputCount, EventManager netPositiveEventManager) : base(applicationName, assignerRegularity, inputCount, outputCount, DisplayAs.AuthenticModel, netPositiveEventManager) {
		}
	}
}
