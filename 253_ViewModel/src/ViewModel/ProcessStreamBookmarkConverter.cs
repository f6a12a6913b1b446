/*
 * Builds a new Path Live menu tree on each call, with Rehearsal and On Air transmission-mode items
 * for each member of three regularities. For each regularity in choices, each value from
 * AllRegulars gets its own section branch, which holds a Tx Mode branch containing the two items
 * bound to that regularity and value.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using ViewModel.AssignerUIUtils;

namespace ViewModel {
    internal sealed class ProcessStreamBookmarkConverter : ContextFactoryBookmarkConverter {
        public ProcessStreamBookmarkConverter() {
        }
        internal MenuListNode PublishOptions() {
            var pathTransmission = PublishAssembly("Path Live");
            var choices = new Dictionary<AssignerRegularity, string>();
            choices.Add(AssignerRegularity.MasterOnly, "Path Live Global");
            choices.Add(AssignerRegularity.StudioMonitors, "Studio");
            choices.Add(AssignerRegularity.MainMonitors, "Control Monitor");
            foreach (var channel in choices) {
                var regularityOptions = channel.Key;
                var groupName = channel.Value;
                foreach (var regularity in regularityOptions.AllRegulars()) {
                    // The value is appended to the group name only when the regularity has more
                    // than one member, so a one-member group appears just as its name, for example
                    // Path Live Global; with several members the labels become the name, a space
                    // and the value.
                    var section = groupName + (regularityOptions.NumRegulars() > 1 ? " " + regularity : string.Empty);
                    var sectionGroup = PublishAssembly(section);
                    var pathTxGroup = PublishAssembly("Tx Mode");
                    // This prefix, for example Path Live Global: Tx Mode followed by a space, is
                    // passed with both items of the section.
                    var sectionPrefix = section + ": Tx Mode ";
                    var rehearsal = new SoftKeyFunctionMenuItem(
                        "Rehearsal", "PressHold.TransmissionModeRehearsalOnOff",
                        regularityOptions, regularity, 0, AssignerFunctionLocation.Bank,
                        false, sectionPrefix, null, null
                    );
                    pathTxGroup.AddChild(new FunctionMenuListNode(rehearsal));
                    var onAir = new SoftKeyFunctionMenuItem(
                        "On Air", "PressHold.TransmissionModeOnAirOnOff",
                        regularityOptions, regularity, 0, AssignerFunctionLocation.Bank,
                        false, sectionPrefix, null, null
                    );
                    pathTxGroup.AddChild(new FunctionMenuListNode(onAir));
                    sectionGroup.AddChild(pathTxGroup);
                    pathTransmission.AddChild(sectionGroup);
                }
            }

            return pathTransmission;
        }
    }
}
