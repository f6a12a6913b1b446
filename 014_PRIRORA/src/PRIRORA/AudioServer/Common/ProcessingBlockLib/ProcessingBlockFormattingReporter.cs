/*
 * Reports a processing block's format and format-component info through the FormattingReporter
 * base, hooking into the block's ready callbacks so each object is handed on as soon as the block
 * has it, either at once or later.
 */
using PRIRORA.AudioServer.Common.AudioUtils;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public class ProcessingBlockFormattingReporter : FormattingReporter
    {
        private readonly ProcessingBlock m_processingBlock;

        //Constructor
        public ProcessingBlockFormattingReporter(ProcessingBlock processingBlock)
        {
            m_processingBlock = processingBlock;
            processingBlock.CallWhenFormatInfoReady(AddFormatting);
            processingBlock.CallWhenFormatComponentInfoReady(AddFormatComponent);
        }

        private void AddFormatting()
        {
            SetObjectsToReport(m_processingBlock.FormatInfo, null);
        }


        private void AddFormatComponent()
        {
            SetObjectsToReport(null, m_processingBlock.FormatComponentInfo);
        }
    }
}
