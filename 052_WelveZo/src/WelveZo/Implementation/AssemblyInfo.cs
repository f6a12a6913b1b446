namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Streaming;

    #region Auto-generated code

    #pragma warning disable 0414 // unused field

    internal sealed
    class AssemblyInfo : PluginOptions
    {
        public AssemblyInfo(ParameterId parameterId) : base(parameterId)
        {
        }

        public EncoderOutput ViewPathAndJoinDirectory(IEnumerable<ParameterData> parameters)
        {
            var query = from parameter in parameters
                select parameter.LoadEditor().ToArray();
            var encoded = query.ToArray();
            return EditResourceAndJoinDirectory(encoded);
        }

        protected override uint SearchGroupAndJoinDirectory => 2u;

        protected override IEnumerable<uint> SplitMenuItemAndJoinDirectory(IEnumerable<uint> words)
        {
            yield return (uint)words.Count();
            yield return words.ProcessIcon();
        }

    }

    #pragma warning restore 0414 // unused field

    #endregion
}
