/*
 * Lazily builds a menu of KVM switching soft key functions for three users, once per instance, and
 * returns the same branch on every later read. The KvmFunctionsBranch getter builds under a
 * private lock, so concurrent first readers wait for one complete branch. ExtractNode creates one
 * sub-branch per user through BatchBuildTreeNode, which adds seven routing items built by
 * SelectVector.
 */
namespace ViewModel
{
using PRIRORA.NetworkTypes;
using System.Linq;
using PRIRORA.UIFramework;
using SoftKeyFunctionMenuItem = PRIRORA.NetworkTypes.MiscAssignerArgs.SoftKeyFunctionMenuItem;

    internal sealed class ImageStackDatabaseEditor : PathSettingsDatabaseEditor
    {
        private readonly object colorLength = new object();

        private MenuListNode childNode;

        /// <summary>
        /// Singleton for the KVM soft key function options
        /// </summary>
        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                lock (colorLength)
                {
                    if (childNode == null)
                    {
                        ExtractNode();
                    }
                    return childNode;
                }
            }
        }

        /// <summary>
        /// Builds the function name from source and target, for example UserPc1 and Left give
        /// CallUserPc1ToLeft. The label serves both as display name and as property value.
        /// </summary>
        private FunctionMenuListNode SelectVector(AssignerRegularity outputID, int firstLog, string timerHandle, string namesInstance, string variableHandle)
        {
            return new FunctionMenuListNode(
                new SoftKeyFunctionMenuItem(
                    displayName: variableHandle,
                    fnName: "Call" + timerHandle + "To" + namesInstance,
                    regularity: outputID,
                    regular: firstLog,
                    index: 0,
                    location: AssignerFunctionLocation.All,
                    dang: false,
                    category: null,
                    propertyName: null,
                    propertyValue: variableHandle));
        }

        /// <summary>
        /// Each user gets PC1, PC2 and Aux routed to left and right, plus keyboard and mouse to
        /// PC1, all carrying that user's regular.
        /// </summary>
        private MenuListNode BatchBuildTreeNode(string outputID, AssignerRegularity firstLog, int timerHandle)
        {
            MenuListNode boundaryId = IncreaseAssembly(outputID);

            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "UserPc1", "Left", outputID + ": PC1 to L"));
            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "UserPc1", "Right", outputID + ": PC1 to R"));
            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "UserPc2", "Left", outputID + ": PC2 to L"));
            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "UserPc2", "Right", outputID + ": PC2 to R"));
            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "AuxInput", "Left", outputID + ": Aux to L"));
            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "AuxInput", "Right", outputID + ": Aux to R"));
            boundaryId.AddChild(SelectVector(firstLog, timerHandle, "KeyboardAndMouse", "UserPc1", outputID + ": Ext KB & M to PC1"));

            return boundaryId;
        }

        private void ExtractNode()
        {
            // childNode is set before the children are added. The nested reads of
            // KvmFunctionsBranch below therefore re-enter the lock on the same thread, which C#
            // allows, and return this node without starting another build.
            childNode = IncreaseAssembly("KVM Functions");

            // Users 1 to 3 map to KvmUser regulars 1 to 3.
            KvmFunctionsBranch.AddChild(BatchBuildTreeNode("User 1", AssignerRegularity.KvmUser, 1));
            KvmFunctionsBranch.AddChild(BatchBuildTreeNode("User 2", AssignerRegularity.KvmUser, 2));
            KvmFunctionsBranch.AddChild(BatchBuildTreeNode("User 3", AssignerRegularity.KvmUser, 3));
        }
    }
}
