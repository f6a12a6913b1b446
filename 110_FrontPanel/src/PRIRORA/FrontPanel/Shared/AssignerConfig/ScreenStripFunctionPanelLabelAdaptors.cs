/*
 * Creates one function-panel label adaptor for each screen strip, numbered 1 to 12, when the
 * builder's helper-function step runs. GetLabelAdapter then looks them up by strip index. The
 * dictionary is static, so every instance shares it.
 */
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.AssignerConfig
{
	public class ScreenStripFunctionPanelLabelAdaptors : GroupBuilder
	{
		public const string ScreenStripPrefix = "StripFP.";

		private static readonly Dictionary<int, FunctionPanelLabelAdaptor> functionPanelLabelAdaptors = new Dictionary<int, FunctionPanelLabelAdaptor>();

		public static FunctionPanelLabelAdaptor GetLabelAdapter( int stripIndex )
		{
			// An index outside 1 to 12, or a lookup before the adaptors are built, yields null and
			// fails the assert.
			FunctionPanelLabelAdaptor functionPanelLabelAdaptor = functionPanelLabelAdaptors.TryGetValueOrDefault( stripIndex, null );
			PriroraAssert.Assert( functionPanelLabelAdaptor != null );
			return functionPanelLabelAdaptor;
		}

		public static int AdaptorsCount
		{
			get
			{
				return functionPanelLabelAdaptors.Count;
			}
		}

		protected override void BuildControlGroups()
		{
		}

		protected override void BuildFunctionGroups()
		{
		}

		protected override void BuildHelperFunctions()
		{
			BuildFpLabelAdaptors();
		}

		private void BuildFpLabelAdaptors()
		{
			for( int i = 1; i <= 12; ++i )
			{
				// Add throws on an existing key, so this build step can only run once per process.
				functionPanelLabelAdaptors.Add( i, new FunctionPanelLabelAdaptor( ScreenStripPrefix, AssignerRegularity.PerStrip, i ) );
			}
		}
	}
}
