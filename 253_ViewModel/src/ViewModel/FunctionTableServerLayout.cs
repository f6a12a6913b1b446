/*
 * Builds a fresh "Mute Group Masters" branch on each UnregisterTextFile call, with one "MG Master
 * N" button item for every N from the MuteGroupMasters minimum to its maximum inclusive.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.ViewModel.SoftKeys;

namespace ViewModel
{
    /// <summary>
    /// Describes the options menu structure with its softkeys and mappings
    /// </summary>
    internal class FunctionTableServerLayout : TeltanexSerializerServerLayout
    {
        public FunctionTableServerLayout()
        {
        }
        
        internal SoftKeyFunctionMenuNode UnregisterTextFile()
        {
            SoftKeyFunctionMenuNode mutegroupBranch = FormatDialog("Mute Group Masters");

            // MG Masters
            for(int indexToAdd = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroupMasters); indexToAdd <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroupMasters); indexToAdd ++)
            {
                // HandleFunctionTable looks nodes up by these exact captions, so changing them
                // stops it from finding the nodes; the index goes in the fifth argument with
                // Assigner3 while the fourth stays zero.
                mutegroupBranch.AddChild(new SoftKeyFunctionMenuNode(
                    new SoftKeyFunctionMenuItem("MG Master " + indexToAdd, "MuteGroupingMasterSwitch", AssignerRegularity.Assigner3, 0, indexToAdd, AssignerFunctionLocation.Buttons)));
            }
            
            return mutegroupBranch;

        }
        
    }
}
