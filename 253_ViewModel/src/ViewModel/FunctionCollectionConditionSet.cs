/*
 * Base for the menu builders: it supplies a helper that wraps a title in a plain MenuListNode,
 * plus one static "None" function entry with an empty identifier.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal  abstract class FunctionCollectionConditionSet
    {
        protected FunctionCollectionConditionSet()
        {}

        public static readonly MenuListNode logCount = new FunctionMenuListNode(new SoftKeyFunctionMenuItem ( "None", string.Empty, default(AssignerRegularity), 0, 0, AssignerFunctionLocation.Both, false, null));

        public static MenuListNode AttachStub ( string wrapperLength  )
        {
            return new MenuListNode (wrapperLength  );
        }
    }
}
