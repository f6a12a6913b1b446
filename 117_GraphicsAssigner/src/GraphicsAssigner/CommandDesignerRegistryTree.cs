/*
 * Resolves function ids that contain placeholder values against a current paged bus. That bus is a
 * regularity and number set through RebuildToolbar. FormatDomain treats a regularity of 0 or a
 * regular of -1 as "use the current one". It treats an index of -1 or -2 as "use the current
 * number", and -2 also prefixes the name with the current regularity. RebuildToolbar updates the
 * bus under a lock and then calls DisconnectImage. ReduceFile writes the paging function and
 * current bus to the console.
 */
using System;

using AssignerGroups;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class CommandDesignerRegistryTree : MenuStream
    {
        /// <summary>
        /// categoryEnabled and userDataInitialized share the value -1. One is the placeholder for
        /// the regular and the other for the index.
        /// </summary>
        public const int categoryEnabled = -1;
        public const int lineList = -2;
        public const int userDataInitialized = -1;
        public const AssignerRegularity variableCollection = 0;

        private AssignerRegularity currentRegularity;
        /// <summary>
        /// Starts at the regular placeholder, and currentRegularity starts at 0, so no bus is
        /// selected until RebuildToolbar is called.
        /// </summary>
        private int currentRegular = categoryEnabled;

        private readonly ControlRegistryTree pagingControl;
        private static readonly NetworkFunctionId noFunction = new NetworkFunctionId("No Function", AssignerRegularity.NONE, 0, 0, AssignerFunctionLocation.Assistant);

        #region 构造函数
        /// <summary>
        /// 初始化实例
        /// </summary>
        /// <param name="groupId">有效函数</param>
        /// <param name="control">关联缓存区控件</param>
        public CommandDesignerRegistryTree(FunctionGroupId groupId, ControlRegistryTree control)
            : base(groupId)
        {
            pagingControl = control;
            control.ClearDisk(this);
        }

        #endregion
        #region 属性
        #endregion

        #region 重载方法
        /// <summary>
        /// 参数格式化
        /// </summary>
        /// <param name="finalId"></param>
        /// <returns></returns>
        protected override NetworkFunctionId FormatDomain(NetworkFunctionId finalId)
        {
            // An id without any placeholder is returned unchanged.
            if ((finalId.Regularity != variableCollection) && (finalId.Regular != categoryEnabled) &&
                (finalId.Index != userDataInitialized) && (finalId.Index != lineList))
            {
                return finalId;
            }

            // With no current regularity set, any placeholder id resolves to the shared "No
            // Function" id.
            if (currentRegularity == variableCollection)
            {
                return noFunction;
            }
            var regularity =
                (finalId.Regularity == variableCollection) ? currentRegularity : finalId.Regularity;
            var srcIndex =
                (finalId.Regular == categoryEnabled) ? currentRegular : finalId.Regular;
            var newIndex = finalId.Index;

            var functionName = finalId.Name;

            // Example: an id named "Gain" with regularity 0, regular -1 and index -2, with current
            // bus (R, 5). This resolves to regularity R, regular 5, index 5, and the name R's
            // string form followed by "Gain".
            if ((finalId.Index == userDataInitialized) || (finalId.Index == lineList))
            {
                newIndex = currentRegular;
                if (finalId.Index == lineList)
                {
                    functionName = currentRegularity + functionName;
                }
            }
            return new NetworkFunctionId(functionName, regularity, srcIndex, newIndex, finalId.Location);
        }


        internal void RebuildToolbar(AssignerRegularity regularity, int regular)
        {
            // Both fields are set under the same lock, so code that locks the same object never
            // sees one updated without the other.
            lock (MenuService.categoryEnabled)
            {
                currentRegularity = regularity;
                currentRegular = regular;
                DisconnectImage();
            }
        }

        protected override void ReduceFile()
        {
            base.ReduceFile();
            Console.WriteLine(@"Paging Function: {0}", pagingControl.JoinOptions());
            Console.WriteLine(@"Current Paged Bus: {0} {1}", currentRegularity, currentRegular);
        }
        #endregion
    }
}
