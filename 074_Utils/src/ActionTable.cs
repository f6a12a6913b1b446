/*
 * Renders bytes as a text hex dump, one line per row of generatorHeader bytes. Each line holds an
 * eight-digit hex offset, the byte values in hex with an extra space after every eighth, and a
 * character column. The uint overload copies its array to raw bytes and calls the byte version.
 * ConnectStream reports whether every element of a uint array is zero, which is true for an empty
 * array.
 */
using System;
using System.Text;

namespace PRIRORA.UtilsLib {
  public class ActionTable {
    public static string ProcessVector(byte[] currentCategory, int generatorHeader = 16, int? filterInitialized = null) {
      if (currentCategory == null)
        return "<null>";

      // The byte count to print is the whole array by default, or filterInitialized capped at the
      // array length.
      int filterInitializeddData = currentCategory.Length;
      if (filterInitialized.HasValue) {
        filterInitializeddData = filterInitialized.Value;
        if (filterInitializeddData > currentCategory.Length) {
          filterInitializeddData = currentCategory.Length;
        }
      }

      char[] firstUserData = "0123456789ABCDEF".ToCharArray();
      const int optionsCache = 11;

      // Column where the character part starts: 11 for the offset, three per hex byte, one per
      // group gap, then two spaces. With 16 per row that is 11 + 48 + 1 + 2 = 62.
      int pathDisposed = optionsCache + generatorHeader * 3 + (generatorHeader - 1) / 8 + 2;
      int fontEnabled = pathDisposed + generatorHeader + Environment.NewLine.Length;
      // One row template of spaces ending in a newline is reused for every row. Only the offset,
      // hex and character slots are overwritten, so the separators stay blank.
      char[] pluginTable = (new String(' ', fontEnabled - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();

      // The capacity is the number of rows times the line length, so the row width must be
      // positive.
      var imageToken = new StringBuilder((filterInitializeddData + generatorHeader - 1) / generatorHeader * fontEnabled);
      for (int queueName = 0; queueName < filterInitializeddData; queueName += generatorHeader) {
        pluginTable[0] = firstUserData[(queueName >> 28) & 0xF];
        pluginTable[1] = firstUserData[(queueName >> 24) & 0xF];
        pluginTable[2] = firstUserData[(queueName >> 20) & 0xF];
        pluginTable[3] = firstUserData[(queueName >> 16) & 0xF];
        pluginTable[4] = firstUserData[(queueName >> 12) & 0xF];
        pluginTable[5] = firstUserData[(queueName >> 8) & 0xF];
        pluginTable[6] = firstUserData[(queueName >> 4) & 0xF];
        pluginTable[7] = firstUserData[(queueName >> 0) & 0xF];
        int offBinIndex = optionsCache;
        int offCharIndex = pathDisposed;

        for (int col = 0; col < generatorHeader; col++) {
          if (col > 0 && (col & 7) == 0)
            offBinIndex += 1;

          // Slots past the end of the data are blanked, because the template still holds the
          // previous row's bytes.
          if ((queueName + col) >= filterInitializeddData) {
            pluginTable[offBinIndex] = ' ';
            pluginTable[offBinIndex + 1] = ' ';
            pluginTable[offCharIndex] = ' ';
          } else {
            byte filterInitializeddDatum = currentCategory[queueName + col];
            pluginTable[offBinIndex] = firstUserData[(filterInitializeddDatum >> 4) & 0xF];
            pluginTable[offBinIndex + 1] = firstUserData[filterInitializeddDatum & 0xF];
            // Bytes below 32 are shown as character 183; other bytes are cast straight to char.
            pluginTable[offCharIndex] = (char)(filterInitializeddDatum < 32 ? 183 : filterInitializeddDatum);
          }
          offBinIndex += 3;
          offCharIndex += 1;
        }

        imageToken.Append(pluginTable);
      }
      return imageToken.ToString();
    }

    public static string ProcessVector(uint[] currentCategory, int generatorHeader = 16, int? filterInitialized = null) {
      byte[] firstUserData = new byte[currentCategory.Length * 4];
      Buffer.BlockCopy(currentCategory, 0, firstUserData, 0, firstUserData.Length);
      return ProcessVector(firstUserData, generatorHeader, filterInitialized);
    }

    public static bool ConnectStream(uint[] currentCategory) {
      foreach (uint filterInitialized in currentCategory)
        if (filterInitialized != 0)
          return false;
      return true;
    }
  }
}
