/*
 * Builds a flat "KVM Functions" soft-key menu on the first read of KvmFunctionsBranch. The menu is
 * one root from FormatDialog with seven leaf items, each pairing a caption with a Call-prefixed
 * command string. All items use no regularity, zeros for both numeric arguments and the Softkeys
 * location, not the SoftkeyFlip location of the screen-page menu.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    /// <summary>
    /// Describes the KVM with it's softkeys and mappings
    /// </summary>
    internal class FileQueueServerLayout : TeltanexSerializerServerLayout
    {
        /// <summary>
        /// Null until KvmFunctionsBranch is first read; GenerateSections then fills it.
        /// </summary>
        private SoftKeyFunctionMenuNode _kvmFunctionsBranch;
        
        public FileQueueServerLayout()
        {
        }
        
        /// <summary>
        /// The complete node tree of function keys
        /// </summary>
        public SoftKeyFunctionMenuNode KvmFunctionsBranch
        {
            get
            {
                // Only the getter calls GenerateSections, and only while the field is null, so the
                // tree is built once; the method itself would overwrite the field if it were
                // called again.
                if(_kvmFunctionsBranch == null)
                {
                    GenerateSections();
                }
                return _kvmFunctionsBranch;
            }
        }
        
        private void GenerateSections()
        {
            _kvmFunctionsBranch = FormatDialog("KVM Functions");

            // Items are added in this sequence: the four user-PC routing items, the two aux-screen
            // items, then the keyboard-and-mouse item.
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("User 1 PC to L", "CallUserPc1ToLeft", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("User 1 PC to R", "CallUserPc1ToRight", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("User 2 PC to L", "CallUserPc2ToLeft", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("User 2 PC to R", "CallUserPc2ToRight", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Aux Screen to L", "CallAuxInputToLeft", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Aux Screen to R", "CallAuxInputToRight", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            _kvmFunctionsBranch.AddChild(new SoftKeyFunctionMenuNode(
                new SoftKeyFunctionMenuItem("Ext KB & M to User PC 1", "CallKeyboardAndMouseToUserPc1", AssignerRegularity.NoRegularity, 0, 0, AssignerFunctionLocation.Softkeys)));
            
        }
    }
}
