/*
 * Callback that ProcessLayoutBuilderType uses to report full or partial recorder settings.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.LiveRecorder
{
	internal delegate void SolutionDictionaryBuilderType(LiveRecorderSettings settings);
}
