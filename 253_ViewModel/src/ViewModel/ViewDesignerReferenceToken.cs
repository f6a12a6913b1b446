/*
 * Builds the "Path Live" menu with one branch per location and regular. Each branch holds a Tx
 * Mode sub-branch with rehearsal and on-air press-hold items.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using CommandInterpreter;

namespace ViewModel
{
    internal sealed class ViewDesignerReferenceToken : ConditionEditorReferenceToken
    {
        public ViewDesignerReferenceToken()
        {
        }

        internal MenuListNode DetachAspect()
        {
            var pathPage = SaveIcon("Path Live");

            // Keys are the regularities to cover and values are the base titles. Each key is also
            // passed to every item built for it as that item's regularity.
            var dList = new Dictionary<AssignerRegularity, string>();
            dList.Add(AssignerRegularity.AllRegulars, "Path Live Global");
            dList.Add(AssignerRegularity.StudioRegulars, "Studio");
            dList.Add(AssignerRegularity.ControlRegulars, "Control Monitor");

            // Store a list of any controller locations that we need to check
                foreach (KeyValuePair<AssignerRegularity, string> entry in dList)
                {
                    var regularity1 = entry.Key;
                    var deviceType = entry.Value;

                    // For each location, get the list of regulars that are relevant (1 in All's case)
                    foreach (var regularity in regularity1.AllRegulars())
                    {
                        // The regular number is appended only when the regularity has more than
                        // one regular. So All gives just Path Live Global, while regular 2 gives
                        // Studio 2 if StudioRegulars has several.
                        var formattedRegularity = deviceType +
                                                  (regularity1.NumRegulars() > 1 ? " " + regularity : string.Empty);
                        var nodeTransmit = SaveIcon(formattedRegularity);
                        var node1 = SaveIcon("Tx Mode");
                        // This is the context string passed as each item's last argument, such as
                        // "Studio 2: Tx Mode " with a trailing space.
                        var formattedCommand = formattedRegularity + ": Tx Mode ";
                        node1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("Rehearsal",
                                "PressHold.TransmissionModeRehearsalOnOff", regularity1, regularity, 0,
                            AssignerFunctionLocation.OpenParamControl, false, formattedCommand)));
                        node1.AddChild(
                            new FunctionMenuListNode(new SoftKeyFunctionMenuItem("On Air",
                                "PressHold.TransmissionModeOnAirOnOff", regularity1, regularity, 0,
                            AssignerFunctionLocation.OpenParamControl, false, formattedCommand)));
                        nodeTransmit.AddChild(node1);
                        // Each regular's branch goes straight under Path Live, so there is no
                        // intermediate node per location.
                        pathPage.AddChild(nodeTransmit);
                    }
                }

            return pathPage;
        }
    }
}
