/*
 * A ConditionTable with the same constructor parameters, including the defaults of 0 and meter
 * display. GenerateActivity ignores the processing block it is given and returns the single
 * graphable block found through the centre section's EarlyAccess path.
 */
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace AudioServer
{
	internal class CommandDesigner : ConditionTable
	{

		public CommandDesigner(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, ProcessingBlock activeNames, int colorEnabled = 0, DisplayAs reasonInstance = DisplayAs.DisplayAsMeter) : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, reasonInstance)
		{
		}

		protected override IGraphableProcessBlock GenerateActivity(ProcessingBlock nameToken)
		{
			// The same object is returned for every argument, including null.
			return TempestCentreSection.EarlyAccess.SearchVector.PublishAssembly;
		}
	}
}
