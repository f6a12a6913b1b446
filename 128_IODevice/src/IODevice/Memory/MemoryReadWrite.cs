/*
 * Defines two abstract bases for memory access, one implementing IWritesMemory and one
 * IReadsMemory. Their bulk and string members return fixed results (false, null, an empty array or
 * an empty string) and never touch memory. A subclass therefore has to supply only the single-word
 * read, write and ReadId operations that are left abstract.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
   internal abstract class PluginSymbolSite: IWritesMemory
   {
      protected PluginSymbolSite()
      {
      }

      public bool WriteMemory(uint address, ushort[] data)
      {
         // Reports failure for any address and data without writing anything, and since data is
         // never read, a null array does not throw.
         return false;
      }

      public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
      {
         return false;
      }

      public abstract bool WriteMemory(uint address, ushort theInt);
   }

   internal abstract class PartitionContextSymbolSite: IReadsMemory
   {
      protected PartitionContextSymbolSite()
      {
      }

      public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
      {
         // The out parameter must be assigned on every path, so it is set to null alongside the
         // false result.
         result = null;
         return false;
      }

      public string ConvertWordsToString(ushort[] words)
      {
         return string.Empty;
      }

      public abstract ushort ReadId(uint address);

      public ushort[] ReadMemory(uint address, uint length)
      {
         return new ushort[0];
      }

      public string ReadMemoryAsString(uint address, uint maxWords)
      {
         return string.Empty;
      }

      public abstract ushort ReadMemory(uint address);
   }
}
