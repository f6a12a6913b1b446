/*
 * Exposes the audio engine's indexed inputs and outputs through IHasIndexedIO as a single
 * instance, since the constructor is private. Both explicit interface methods forward their start
 * index and count unchanged to AudioEngine.Instance and are reachable only through the interface.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace PRIRORA.BulkIO.GenericControl
{
    public class IndexedBulkIOProvider : IHasIndexedIO
    {
        private IndexedBulkIOProvider()
        {
        }

        public static readonly IndexedBulkIOProvider Instance = new IndexedBulkIOProvider();

        CoreInput[] IHasIndexedIO.GetIndexedInputs(int startIndex, int count)
        {
            return AudioEngineLib.AudioEngine.Instance.GetIndexedInputs(startIndex, count);
        }

        CoreOutput[] IHasIndexedIO.GetIndexedOutputs(int startIndex, int count)
        {
            return AudioEngineLib.AudioEngine.Instance.GetIndexedOutputs(startIndex, count);
        }
    }
}
