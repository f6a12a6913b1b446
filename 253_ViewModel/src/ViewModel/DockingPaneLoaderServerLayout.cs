/*
 * Builds a "Monitor Functions" soft-key tree of button assignments on the first read of
 * MonitorFunctionsBranch. The first loop adds a "Main Monitor N" branch with eight items for each
 * value that AssignerRegularityHelper.AllRegulars yields for Assigner909. The second loop adds a
 * "Studio Monitor N" branch with four items for each Assigner808 value. Command strings come from
 * the constant base names, and each item carries its regularity and loop index, so branches of one
 * kind differ only by that index and their captions. All main branches are attached before any
 * studio branch.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    internal sealed class DockingPaneLoaderServerLayout : TeltanexSerializerServerLayout
    {
        /// <summary>
        /// Each base name is the same string for every branch of one kind; only the index argument
        /// passed next to it varies from branch to branch.
        /// </summary>
        const string _monitorSectionAltMonitorBasename = "MonitorSectionAltMonitor";
        const string _monitorSectionAltStereoReturnBasename = "MonitorSectionAltStereoReturn";
        const string _monitorSectionMainCutBasename = "MonitorSectionMainCutState";
        const string _monitorSectionMainDimBasename = "MonitorSectionMainDimState";
        const string _monitorSectionMainInsertABasename = "MonitorSectionMainInsertA";
        const string _monitorSectionMainInsertBBasename = "MonitorSectionMainInsertB";
        const string _monitorSectionMainMonitorSourceBasename = "MonitorSectionMainMonitorSource";
        const string _studioMonitorCutBasename = "StudioMonitorCutState";
        const string _studioMonitorDimBasename = "StudioMonitorDimState";
        const string _studioMonitorSoloBasename = "StudioMonitorSoloState";
        const string _studioMonitorTalkbackBasename = "StudioMonitorTalkbackState";
        /// <summary>
        /// Stays null until the first read of MonitorFunctionsBranch, then holds the finished root.
        /// </summary>
        SoftKeyFunctionMenuNode _monitorFunctionsBranch;
        
        public SoftKeyFunctionMenuNode MonitorFunctionsBranch
        {
            get
            {
                if(_monitorFunctionsBranch == null)
                {
                    GenerateSections();
                }
                return _monitorFunctionsBranch;
            }
        }
        
        private void GenerateSections()
        {
            // Because of this second null test, a repeated call leaves the existing tree untouched
            // instead of appending duplicate monitor branches.
            if(_monitorFunctionsBranch == null)
            {
                _monitorFunctionsBranch = FormatDialog( "Monitor Functions");

                // Actions for Main Monitor Branches.
                foreach(int indexToAdd in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Assigner909))
                {
                    // The prefix names both the branch and each item's long caption; for an index
                    // of 1 this gives the branch "Main Monitor 1" and captions such as "Main
                    // Monitor 1: Cut".
                    string baseId = "Main Monitor " + indexToAdd;

                    SoftKeyFunctionMenuNode mainNode = FormatDialog(baseId);

                    // Every item here passes Assigner909, the loop index, zero, the Buttons
                    // location and true, so only the short caption, command string and long
                    // caption change from item to item.
                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", _monitorSectionMainCutBasename, AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Cut");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(cutItem));
                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", _monitorSectionMainDimBasename, AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Dim");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(dimItem));
                    // Ext1 and Ext2 share one base name plus a suffix, giving the command strings
                    // "MonitorSectionMainMonitorSource.Ext1" and
                    // "MonitorSectionMainMonitorSource.Ext2".
                    SoftKeyFunctionMenuItem ext1Item = new SoftKeyFunctionMenuItem("Ext1", _monitorSectionMainMonitorSourceBasename + ".Ext1", AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Ext1");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(ext1Item));
                    SoftKeyFunctionMenuItem ext2Item = new SoftKeyFunctionMenuItem("Ext2", _monitorSectionMainMonitorSourceBasename + ".Ext2", AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Ext2");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(ext2Item));
                    SoftKeyFunctionMenuItem insertAItem = new SoftKeyFunctionMenuItem("Insert A", _monitorSectionMainInsertABasename, AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": InsertA");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(insertAItem));
                    SoftKeyFunctionMenuItem insertBItem = new SoftKeyFunctionMenuItem("Insert B", _monitorSectionMainInsertBBasename, AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": InsertB");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(insertBItem));
                    SoftKeyFunctionMenuItem altReturnFunction = new SoftKeyFunctionMenuItem("Alt Return", _monitorSectionAltStereoReturnBasename, AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": AltReturn");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(altReturnFunction));
                    SoftKeyFunctionMenuItem altInputFunction = new SoftKeyFunctionMenuItem("Alt Input",_monitorSectionAltMonitorBasename, AssignerRegularity.Assigner909, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": AltInput");
                    mainNode.AddChild(new SoftKeyFunctionMenuNode(altInputFunction));
                    
                    // The branch is attached to the root only after its eight items are in place,
                    // so the root receives each branch already filled.
                    _monitorFunctionsBranch.AddChild(mainNode);
                }

                // Actions for Studio Monitor Branches.
                foreach(int indexToAdd in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Assigner808))
                {
                    // Studio branches use the Assigner808 range instead, so their count follows
                    // that range and need not match the number of main branches.
                    string baseId = "Studio Monitor " + indexToAdd;
                    
                    SoftKeyFunctionMenuNode studioNode = FormatDialog(baseId);

                    SoftKeyFunctionMenuItem cutItem = new SoftKeyFunctionMenuItem("Cut", _studioMonitorCutBasename, AssignerRegularity.Assigner808, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Cut");
                    studioNode.AddChild(new SoftKeyFunctionMenuNode(cutItem));
                    SoftKeyFunctionMenuItem dimItem = new SoftKeyFunctionMenuItem("Dim", _studioMonitorDimBasename, AssignerRegularity.Assigner808, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Dim");
                    studioNode.AddChild(new SoftKeyFunctionMenuNode(dimItem));
                    // The long captions follow the same pattern; for an index of 2 this one is
                    // "Studio Monitor 2: Talkback".
                    SoftKeyFunctionMenuItem talkbackItem = new SoftKeyFunctionMenuItem("Talkback",_studioMonitorTalkbackBasename, AssignerRegularity.Assigner808, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Talkback");
                    studioNode.AddChild(new SoftKeyFunctionMenuNode(talkbackItem));
                    SoftKeyFunctionMenuItem soloItem = new SoftKeyFunctionMenuItem("Solo", _studioMonitorSoloBasename, AssignerRegularity.Assigner808, indexToAdd, 0, AssignerFunctionLocation.Buttons, true, baseId + ": Solo");
                    studioNode.AddChild(new SoftKeyFunctionMenuNode(soloItem));
                    
                    // Studio branches follow all main branches in the root's child order because
                    // this loop runs second.
                    _monitorFunctionsBranch.AddChild(studioNode);
                }
            }
        }
    }
}
