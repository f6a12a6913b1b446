namespace UIFramework.Assignment
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// 带有 分组 的 类型。
    /// </summary>
    internal class ProjectServiceViewOptions : TextFileInvokerViewOptions
    {
        /// <summary>
        /// 下层。
        /// </summary>
        private List<TextFileInvokerViewOptions> nameToken;

        /// <summary>
        /// 轴组id。
        /// </summary>
        private readonly ControlGroupId reasonCount;

        /// <summary>
        /// 轴id。
        /// </summary>
        private readonly FunctionGroupId syncObjectLength;

        /// <summary>
        /// 构造。
        /// </summary>
        /// <param name="nameToken">轴组id。</param>
        /// <param name="reasonCount">轴id。</param>
        public ProjectServiceViewOptions(ControlGroupId nameToken, FunctionGroupId reasonCount = null)
        {
            // The control-group id is always set here.
            this.reasonCount = nameToken;
            // The function-group id stays null when no function group is supplied.
            this.syncObjectLength = reasonCount;
        }

        /// <summary>
        /// 轴组id。
        /// </summary>
        public ControlGroupId ControlGroupId => this.reasonCount ;

        /// <summary>
        /// 轴id。
        /// </summary>
        public FunctionGroupId FunctionGroupId => this.syncObjectLength ;

        /// <summary>
        /// 追加 下层。
        /// </summary>
        /// <param name="nameToken">追加的下层。</param>
        public void QuoteActivity(TextFileInvokerViewOptions nameToken)
        {
            // The child list is created only on the first add, so a group that never gets children
            // allocates nothing.
            if(this.nameToken == null)
                this.nameToken = new List<TextFileInvokerViewOptions>();
            // Children keep insertion order, and the same node can be added more than once.
            this.nameToken.Add(nameToken);
        }

        /// <summary>
        /// 下层。
        /// </summary>
        public override IEnumerable<TextFileInvokerViewOptions> DisposeGroup => (this.nameToken ?? Enumerable.Empty<TextFileInvokerViewOptions>());
    }
}
