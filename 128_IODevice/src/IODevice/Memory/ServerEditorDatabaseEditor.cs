/*
 * Abstract memory reader: subclasses supply single-word reads and ReadId, while bulk reads,
 * conversions and string reads return an empty array, an empty string or failure.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory {
  internal abstract class ServerEditorDatabaseEditor : IReadsMemory {
    protected ServerEditorDatabaseEditor() { }
    public abstract ushort ReadMemory(uint address);
    public ushort[] ReadMemory(uint address, uint length) => new ushort[0];

    public abstract ushort ReadId(uint address);

    /// <summary>
    /// Always returns false with result set to null, so callers must check the return value before
    /// using result.
    /// </summary>
    public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result) {
      result = null;
      return false;
    }
    public string ConvertWordsToString(ushort[] words) => string.Empty;

    public string ReadMemoryAsString(uint address, uint maxWords) => string.Empty;
  }
}
