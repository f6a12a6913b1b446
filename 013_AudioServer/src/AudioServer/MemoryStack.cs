/*
 * Links a Direct Out path's output block to its ToneIdTbInjectBlock. For a non-master regularity,
 * the constructor looks up both blocks on the path and, only if both exist, subscribes to the
 * output block's reasonAvailable event. Each event reads the output block's DSP output slot 0 and
 * passes it to the inject block's ToggleConnection. CopyMethod prints both blocks' numbers and
 * slots to the console and copes with either block being missing.
 */
using System;
using System.Diagnostics;

using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Creates a Processing-Block to control a Direct Out signal flow
    /// </summary>
    internal class MemoryStack : ProcessingBlock
    {
        public MemoryStack(AssignerRegularity nameToken, int reasonCount, Path syncObjectLength)
            : base(nameToken, reasonCount, AutoSection.Output, 0, false, false)
        {
            // A master regularity skips all setup and leaves both blocks null, so no event is
            // hooked and CopyMethod prints "Null" for both.
            if (!AssignerRegularityHelper.IsMasterRegularity(nameToken))
            {
                variableInitialized = syncObjectLength;

                valuesToken = syncObjectLength.GetProcessingBlock(Path.ProcessingBlockType.OutputBlock) as BitmapSettings;
                rootFilter = syncObjectLength.GetProcessingBlock(Path.ProcessingBlockType.ToneIdTbInjectBlock) as BitmapSettings;

                // The subscription happens only when both blocks were found, which is what lets
                // engageTrue assert that they are non-null.
                if (null == valuesToken || null == rootFilter)
                {
                    sessionPosition.TraceEvent(TraceEventType.Error, 0, "Failed to find necessary Direct out blocks for {0} ({1}, {2})", new object[] { syncObjectLength, valuesToken, rootFilter });
                }
                else
                {
                    valuesToken.reasonAvailable += new BitmapSettings.ConfigType(SaveVector);
                }
            }
        }

        private static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("DirectOutSignalFlowBlock");

        private readonly BitmapSettings valuesToken;    // Direct Out's OuputBlk.
        private readonly BitmapSettings rootFilter;   // Direct Out's ToneIdTbBlock.
        private readonly Path variableInitialized;

        /// <summary>
        /// Handler for reasonAvailable; it ignores its arguments, and every event re-runs
        /// engageTrue.
        /// </summary>
        private void SaveVector(BitmapSettings nameToken, int reasonCount)
        {
            engageTrue();
        }

        /// <summary>
        /// Pull Direct Out output from its (DSP) WorkBuffer
        /// </summary>
        private void engageTrue()
        {
            PriroraAssert.Assert(null != valuesToken);
            PriroraAssert.Assert(null != rootFilter);

            int leadIdLeft_dsp;
            // EditContext reports success through its return value; on false, the out slot is not
            // forwarded and the failure is traced instead.
            if (valuesToken.EditContext(out leadIdLeft_dsp, 0))
            {
                rootFilter.ToggleConnection(leadIdLeft_dsp);
            }
            else
            {
                sessionPosition.TraceEvent(TraceEventType.Error, 0, "Failed to find DSP output slot for output block {0}.", new object[] { valuesToken });
            }
        }

        public void CopyMethod(string nameToken)
        {
            // The -2 starting values only satisfy definite assignment when a block is null; in
            // that case the block's line prints "Null", so -2 never reaches the output.
            int pixelPoints_output = -2;
            int leadIdLeft_dsp = -2;

            int backgroundPause_output = -2;
            int leadIdRight_toneidtb = -2;
            int finalCatchIndex_toneidtb = -2;
            int backgroundPause_toneidtb = -2;

            if (null != valuesToken)
            {
                valuesToken.InsertDeployment(out backgroundPause_output);
                valuesToken.ExitComponent(out pixelPoints_output, 0);
                valuesToken.EditContext(out leadIdLeft_dsp, 0);
            }

            if (null != rootFilter)
            {
                rootFilter.InsertDeployment(out backgroundPause_toneidtb);
                rootFilter.ExitComponent(out leadIdRight_toneidtb, 0);
                rootFilter.EditContext(out finalCatchIndex_toneidtb, 0);
            }

            // When the output block is also a DeploymentSite, its own PrintView text replaces the
            // gathered numbers. nameToken prefixes every line, so passing "  " indents the whole
            // block.
            DeploymentSite outputBlk = valuesToken as DeploymentSite;
            Console.WriteLine("{0}DirectOutSignalFlow Block:", nameToken);
            Console.WriteLine("{0}  OuputBlock: {1}.", nameToken, (null != outputBlk ? outputBlk.PrintView() : (null != valuesToken) ? $"BlockNum {backgroundPause_output}, InputSlot {pixelPoints_output}, OutputSlot {leadIdLeft_dsp}" : "Null"));
            Console.WriteLine("{0}  ToneIdTbBlock: {1}.", nameToken, (null != rootFilter) ? $"BlockNum {backgroundPause_toneidtb}, Primary InputSlot {leadIdRight_toneidtb}, OutputSlot {finalCatchIndex_toneidtb}" : "Null");
        }

    }
}
