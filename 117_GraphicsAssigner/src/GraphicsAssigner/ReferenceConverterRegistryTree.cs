/*
 * Exposes the selected favorite view as a configurable text function named
 * "SelectedSSFavoriteView" with code "SSFV", starting from the given default view. This is the
 * name that BuilderProviderRegistryTree and ContextTypeRegistryTree bind their helpers to.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// 构造配置视图实例
    /// </summary>
    public class ReferenceConverterRegistryTree : DatabaseSiteRegistryTree
    {
        #region 构造函数

        public ReferenceConverterRegistryTree(string defaultView, AssignerRegularity regularity, int index, int regular)
            : base(new TextValueEventArgs(defaultView))
        {
            PrintFunction(new LineOptionsRegistryTree
                            (
                            "SelectedSSFavoriteView",
                            regularity,
                            index,
                            regular,
                            "SSFV",
                            this
                            ),
                          new ClientStreamRegistryTree(this),
                          new ToolboxOptionsRegistryTree(this));
        }
        #endregion

        #region GenericFunctionInstance父类成员重写
        /// <summary>
        /// （功能）：
        ///         （应选择位置实际接口通知本配置实例对象）更新硬件通知
        /// </summary>
        protected override void UpdateHardware()
        {
        }
        #endregion
    }
}
