/*
 * Encodes parameter data without a codec. Each ParameterData becomes one word array through
 * ConditionInvokerMethodTree.CheckDatabase, and the rows, one per input in order, go to the
 * inherited ListConditionAndPublishLine. The overrides match DockingPaneHelperMethodTree: the
 * constant 2 and a two-word sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	internal sealed class MemoryStreamMethodTree : TemplateContextMethodTree
	{
		public MemoryStreamMethodTree(global::PRIRORA.WelveZo.ParameterId parameterId)
			: base(parameterId)
		{
		}

        public global::PRIRORA.WelveZo.Implementation.Streaming.EncoderOutput LoadPaneAndPublishLine(IEnumerable<ParameterData> parameterDatas)
        {
            uint[][] array = (from parameterData in parameterDatas
                              select ConditionInvokerMethodTree.CheckDatabase(parameterData).ToArray())
                              .ToArray();
            return ListConditionAndPublishLine(array);
        }

		protected override uint DisableEmulatorAndPublishLine { get { return 2u; } }

		/// <summary>
		/// Yields two words: the input word count, then CommandConverterMethodTree.PublishLine over
		/// the same words.
		/// </summary>
		protected override IEnumerable<uint> PrintBuilderAndPublishLine(IEnumerable<uint> words)
		{
			yield return (uint)words.Count();
			yield return CommandConverterMethodTree.PublishLine(words);
		}
	}
}
