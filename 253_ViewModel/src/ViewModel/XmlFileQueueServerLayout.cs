/*
 * Lazily builds the "Console Functions" soft-key branch. It has one node per console number, each
 * holding a Rehearse Mode item and one Mute Group item for each visible mute-group display number.
 * The branch is built on the first read of ConsoleFunctionsBranch and then cached. Later changes
 * to the mute-group map are not reflected in it.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    internal sealed class XmlFileQueueServerLayout : TeltanexSerializerServerLayout
    {
        #region Fields
        private SoftKeyFunctionMenuNode _consoleFunctionsBranch;
        #endregion


        #region Properties
        /// <summary>
        /// Gets the console functions branch.
        /// </summary>
        public SoftKeyFunctionMenuNode ConsoleFunctionsBranch
        {
            get
            {
                // The branch is built on the first read and returned as the same instance
                // afterwards.
                if (_consoleFunctionsBranch == null)
                {
                    initializePrototype();
                }
                return _consoleFunctionsBranch;
            }
        }
        #endregion


        private void initializePrototype()
        {
            // Also guards direct calls, so the branch is built at most once.
            if (_consoleFunctionsBranch == null)
            {
                _consoleFunctionsBranch = FormatDialog("Console Functions");

                // One branch for each console number that AssignerRegularityHelper reports.
                foreach (int consoleNumber in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Console))
                {
                    string nodeName = "Console " + consoleNumber;
                    SoftKeyFunctionMenuNode consoleNode = FormatDialog(nodeName);

                    // Uses the console number as the regular, passes 0 as the extra number, and
                    // has a description such as "Console 1: Rehearse".
                    var rehearse = new SoftKeyFunctionMenuItem("Rehearse Mode", "GlobalRehearseMode", AssignerRegularity.Console,
                                     consoleNumber, 0, AssignerFunctionLocation.BigButtonGrid, false, nodeName + ": Rehearse");
                    consoleNode.AddChild(new SoftKeyFunctionMenuNode(rehearse));

                    // Visible display numbers are used as keys into the map, and the item carries
                    // the mapped group number. For example, display 2 mapped to group 5 gives a
                    // button labelled "Mute Group 2".
                    var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(AssignerRegularity.MuteGrouping);
                    var visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(AssignerRegularity.MuteGrouping);
                    // The mute-group map is read again for each console, and every console gets
                    // the same set of groups.
                    foreach (int display in visibleDisplayNumbers)
                    {
                        var muteGroupNumber = displayToRegular[display];

                        // The label and the description use the display number, while the command
                        // argument is the mapped group number. For display 2 on console 1 the
                        // description is "Console 1: MG2".
                        var muteGroup = new SoftKeyFunctionMenuItem("Mute Group " + display, "MuteGroupingMasterSwitch",
                                    AssignerRegularity.Console, consoleNumber, muteGroupNumber,
                                    AssignerFunctionLocation.BigButtonGrid, false, nodeName + ": MG" + display);
                        consoleNode.AddChild(new SoftKeyFunctionMenuNode(muteGroup));
                    }

                    _consoleFunctionsBranch.AddChild(consoleNode);
                }
            }
        }
    }
}
