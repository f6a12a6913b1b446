/*
 * Encodes parameter data with a type codec from the inherited DeployDatabaseAndPublishLine. Each
 * ParameterData becomes one word array through ConditionInvokerMethodTree.RebuildServer, and the
 * jagged result goes to the inherited ListConditionAndPublishLine. The overrides supply the
 * constant 2 and a two-word sequence built from a set of words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	internal sealed class DockingPaneHelperMethodTree : TemplateContextMethodTree
	{
		public DockingPaneHelperMethodTree(global::PRIRORA.WelveZo.ParameterId parameterId)
			: base(parameterId)
		{
		}

        public global::PRIRORA.WelveZo.Implementation.Streaming.EncoderOutput LoadPaneAndPublishLine(global::PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs codecLookup, IEnumerable<ParameterData> parameterDatas)
        {
            TypeCodec typeCodec = DeployDatabaseAndPublishLine(codecLookup);
            // With no codec, NotSupportedException is thrown before any parameter data is
            // enumerated.
            if (typeCodec == null)
            {
                throw new NotSupportedException();
            }
            // The result has one row per ParameterData, in input order; empty input gives an empty
            // outer array.
            uint[][] array = (from parameterData in parameterDatas
                              select ConditionInvokerMethodTree.RebuildServer(parameterData, typeCodec).ToArray()).ToArray();
            return ListConditionAndPublishLine(array);
        }

		protected override uint DisableEmulatorAndPublishLine { get { return 2u; } }

		/// <summary>
		/// Yields exactly two words: the word count, e.g. 3 for three words, then the one value
		/// CommandConverterMethodTree.PublishLine computes from the same words.
		/// </summary>
		protected override IEnumerable<uint> PrintBuilderAndPublishLine(IEnumerable<uint> words)
		{
			yield return (uint)words.Count();
			yield return CommandConverterMethodTree.PublishLine(words);
		}
	}
}
