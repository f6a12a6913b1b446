/*
 * Encodes a table of parameter data as words. LoadPaneAndPublishLine resolves an encoder through
 * the codec lookup and encodes each parameter separately. The overridden word producer then
 * prefixes the items with the stored result code and an item count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
	internal sealed class ContextTableMethodTree : TemplateContextMethodTree
	{
		public const ResultCode queryInitialized = ResultCode.PRIRORA_SUCCESS;
		private ResultCode       lastNode;

		public ContextTableMethodTree(ParameterId outputCollection) : base(outputCollection)
		{
			ParameterResultCode = ResultCode.PRIRORA_SUCCESS;
		}

		public ResultCode ParameterResultCode
		{
			get => lastNode;
			set => lastNode = value;
		}

		public EncoderOutput LoadPaneAndPublishLine(ILooksUpTypeCodecs       outputCollection,
		                                            IEnumerable<ParameterData> childWrapper)
		{
			var encoder = DeployDatabaseAndPublishLine(outputCollection);
			// When no encoder is resolved, NotSupportedException is thrown before any parameter is
			// encoded.
			if (encoder == null) {
				throw new NotSupportedException();
			}
			// Each parameter becomes its own word array, and both levels are materialised eagerly,
			// so all encoding finishes before the arrays are handed on.
			var data = childWrapper.Select(p => ConditionInvokerMethodTree.PublishLine(p, encoder).ToArray()).ToArray();
			return ListConditionAndPublishLine(data);
		}

		#region Overrides of TemplateContextMethodTree

		protected override uint DisableEmulatorAndPublishLine => 3;

		protected override IEnumerable<uint> PrintBuilderAndPublishLine(IEnumerable<uint> outputCollection)
		{
			// Word layout is result code, item count, then the converted items. For example, a
			// success code and two items give the code's word, then 2, then the items' words. The
			// input sequence is enumerated once to count and again to emit.
			uint length = (uint) ParameterResultCode;
			yield return length;
			length = (uint) outputCollection.Count();
			yield return length;
			foreach (var outputWord in CommandConverterMethodTree.PublishLine(outputCollection)) {
				yield return outputWord;
			}
		}

		#endregion
	}
}
