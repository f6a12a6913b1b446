namespace UIFramework.Assignment
{
    using System;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// <see cref="AssignerScope" /> 的加工扩展。
    /// </summary>
    internal static class AspectStreamViewOptions
    {
        /// <summary>
        /// 将 画面 加工为 轴。
        /// </summary>
        /// <param name="nameToken">关联的 <see cref="AssignerScope" />。</param>
        /// <param name="reasonCount">命名 追加 的 后缀。</param>
        public static ControlId OrderResource(this AssignerScope nameToken, String reasonCount)
        {
            // The suffix is appended straight after NamePrefix, so prefix "A" with suffix "1"
            // gives "A1". A null suffix also leaves just the prefix. Regularity, Regular and Index
            // are passed on unchanged.
            return new ControlId((nameToken.NamePrefix + reasonCount), nameToken.Regularity, nameToken.Regular, nameToken.Index);
        }

        /// <summary>
        /// 将 画面 加工为 轴组。
        /// </summary>
        /// <param name="nameToken">关联的 <see cref="AssignerScope" />。</param>
        /// <param name="reasonCount">命名 追加 的 后缀。</param>
        public static ControlGroupId AddCommand(this AssignerScope nameToken, String reasonCount = "")
        {
            // With the default empty suffix, the group id's name is exactly NamePrefix.
            return new ControlGroupId((nameToken.NamePrefix + reasonCount), nameToken.Regularity, nameToken.Regular, nameToken.Index);
        }

        /// <summary>
        /// 将 画面 加工为 轴。
        /// </summary>
        /// <param name="nameToken">关联的 <see cref="AssignerScope" />。</param>
        /// <param name="reasonCount">命名。</param>
        public static NetworkFunctionId CheckComponent(this AssignerScope nameToken, String reasonCount, AssignerFunctionLocation syncObjectLength = AssignerFunctionLocation.Aspect)
        {
            // Unlike the other helpers, the name is used as given, without NamePrefix. The
            // location defaults to Aspect.
            return new NetworkFunctionId(reasonCount, nameToken.Regularity, nameToken.Regular, nameToken.Index, syncObjectLength);
        }

        /// <summary>
        /// 将 画面 加工为 轴组。
        /// </summary>
        /// <param name="nameToken">关联的 <see cref="AssignerScope" />。</param>
        /// <param name="reasonCount">命名 追加 的 后缀。</param>
        public static FunctionGroupId CleanAspect(this AssignerScope nameToken, String reasonCount = "")
        {
            return new FunctionGroupId((nameToken.NamePrefix + reasonCount), nameToken.Regularity, nameToken.Regular, nameToken.Index);
        }
    }
}
