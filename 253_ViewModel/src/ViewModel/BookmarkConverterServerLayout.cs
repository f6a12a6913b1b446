/*
 * Builds a fixed three-level soft-key menu tree once, on the first read of MenuSelectBranch, and
 * keeps it for later reads. The root "Menu Select" holds a "Setup" branch followed by five leaf
 * items. "Setup" holds an "Options" branch followed by six leaf items, and "Options" holds five
 * leaf items. Every leaf is a new SoftKeyFunctionMenuItem with no regularity, zero for both
 * numeric arguments and the SoftkeyFlip location, so only its caption and command string set it
 * apart.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    internal class BookmarkConverterServerLayout : TeltanexSerializerServerLayout
    {
        /// <summary>
        /// Null until the first read of MenuSelectBranch; after GenerateSections runs it holds the
        /// root of the whole tree.
        /// </summary>
        private SoftKeyFunctionMenuNode _menuSelectBranch;
        
        public SoftKeyFunctionMenuNode MenuSelectBranch
        {
            get
            {
                // The null test makes the build happen once; GenerateSections itself assigns the
                // field without checking, so calling it again from elsewhere would replace the
                // tree with a fresh copy.
                if(_menuSelectBranch == null)
                {
                    GenerateSections();
                }
                return _menuSelectBranch;
            }
        }
        
        private void GenerateSections()
        {
            // The root is assigned to the field before any children are made, and every nested
            // branch hangs from it, so the getter returns the full tree once this method ends.
            _menuSelectBranch = FormatDialog("Menu Select");

            SoftKeyFunctionMenuNode setupBranch = FormatDialog("Setup");
            _menuSelectBranch.AddChild(setupBranch);

            SoftKeyFunctionMenuNode optionsBranch = FormatDialog("Options");
            // Options is attached to Setup before Setup's own six items are added, so in call
            // order it comes ahead of them among Setup's children.
            setupBranch.AddChild(optionsBranch);
                                                                    
            // Command strings at this level share the ScreenPageSetupOptionsItem prefix, at the
            // Setup level ScreenPageSetupItem and at the root ScreenPageRootItem, so the prefix
            // mirrors the item's depth in the tree.
            optionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Console", "ScreenPageSetupOptionsItem.Console", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            optionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("System", "ScreenPageSetupOptionsItem.System", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            optionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Surface", "ScreenPageSetupOptionsItem.Surface", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            optionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("User", "ScreenPageSetupOptionsItem.User", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            optionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Remote", "ScreenPageSetupOptionsItem.Remote", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            
            setupBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Console Configuration", "ScreenPageSetupItem.ConsoleConfiguration", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            setupBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Layer Manager", "ScreenPageSetupItem.LayerManager", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            setupBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("I/O", "ScreenPageSetupItem.IO", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            setupBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Fast Route", "ScreenPageSetupItem.FastRoute", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            setupBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Showfiles", "ScreenPageSetupItem.Showfiles", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            setupBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Presets", "ScreenPageSetupItem.Presets", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            
            // Root leaf items are added after the Setup branch, so Setup precedes Automation,
            // Overview, Effects, Matrix and Channel View in the root's child order.
            _menuSelectBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Automation", "ScreenPageRootItem.Automation", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            _menuSelectBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Overview", "ScreenPageRootItem.Overview", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            _menuSelectBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Effects", "ScreenPageRootItem.Effects", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            _menuSelectBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Matrix", "ScreenPageRootItem.Matrix", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
            _menuSelectBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Channel View", "ScreenPageRootItem.ChannelView", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.SoftkeyFlip)));
        }
    }
}
