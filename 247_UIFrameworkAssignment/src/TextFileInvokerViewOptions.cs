namespace UIFramework.Assignment
{
    using System.Collections.Generic;

    /// <summary>
    /// 文件  的  矢量 。
    /// </summary>
    internal abstract class TextFileInvokerViewOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextFileInvokerViewOptions"/> class.
        /// </summary>
        protected TextFileInvokerViewOptions()
        {
        }

        /// <summary>
        /// 查询 下层 函数。
        /// </summary>
        public virtual IEnumerable<TextFileInvokerViewOptions> DisposeGroup
        {
            get
            {
                // Nodes without children yield an empty sequence rather than null, so callers can
                // enumerate without checking.
                yield break;
            }
        }
    }
}
