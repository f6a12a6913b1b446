/*
 * Encodes parameters with a codec from a lookup and puts a three-word header in front of the
 * output; the header's first word is a result code that callers can set.
 */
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
    class FormInvoker : PluginOptions
    {
        /// <summary>
        /// Default result code applied by the constructor.
        /// </summary>
        public const ResultCode generatorAndurlInstance = ResultCode.Success;

        private ResultCode parameterResultCode;

        public FormInvoker(ParameterId parameterId)
            : base(parameterId)
        {
            // Every new instance starts with Success until a caller changes the property.
            ParameterResultCode = generatorAndurlInstance;
        }

        public ResultCode ParameterResultCode
        {
            get { return parameterResultCode; }
            set { parameterResultCode = value; }
        }

        public EncoderOutput ViewPathAndJoinDirectory(ILooksUpTypeCodecs codecs,
            IEnumerable<ParameterData> parameters)
        {
            var codec = FreeToolboxAndJoinDirectory(codecs);
            // Throws before any parameter is encoded if no codec matches.
            if (codec == null) throw new NotSupportedException();
            var query = from parameter in parameters
                select parameter.ProcessIcon(codec).ToArray();
            var encoded = query.ToArray();
            return EditResourceAndJoinDirectory(encoded);
        }

        /// <summary>
        /// Header length, matching the three words yielded below.
        /// </summary>
        protected override uint SearchGroupAndJoinDirectory => 3u;

        protected override IEnumerable<uint> SplitMenuItemAndJoinDirectory(IEnumerable<uint> words)
        {
            // The result code comes first, before the word count and the ProcessIcon value; the
            // value written is whatever the property holds when this sequence is enumerated.
            yield return (uint) ParameterResultCode;
            yield return (uint) words.Count();
            yield return words.ProcessIcon();
        }

    }

    #pragma warning restore 0414 // unused field

    #endregion
}
