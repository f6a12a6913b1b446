/*
 * Builds a 'Mute Group Masters' menu node holding one soft-key function item for each value in the
 * REGULARITY_32 range, with each item wrapped in a FunctionMenuListNode.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
    internal class BookmarkContextMemoryResolver : MenuItemAttributeMemoryResolver
    {
        public BookmarkContextMemoryResolver() { }

#region Validator add

        /// <summary>
        /// A new tree is built on every call and nothing is cached, so repeated calls return
        /// separate node instances.
        /// </summary>
        internal PRIRORA.UIFramework.MenuListNode SaveActivator()
        {
            var editorHash = DisposeBitmap("Mute Group Masters");

            // Both bounds are inclusive, so the loop visits Min through Max; the running value is
            // both the number in each 'MG Master' label and the fifth constructor argument.
            for (var regular = AssignerRegularityHelper.Min(AssignerRegularity.REGULARITY_32); regular <= AssignerRegularityHelper.Max(AssignerRegularity.REGULARITY_32); ++regular)
            {
                var mute = new SoftKeyFunctionMenuItem("MG Master " + regular,
                                                       "MuteGroupingMasterSwitch",
                                                       AssignerRegularity.REGULARITY_4,
                                                       0,
                                                       regular,
                                                       AssignerFunctionLocation.LOC_64x64,
                                                       false);

                editorHash.AddChild(new PRIRORA.UIFramework.FunctionMenuListNode(mute));
            }

            return editorHash;
        }

#endregion
    }
}
