/*
 * Loads a name map from a text file with one "original mapped" pair per line, and looks names up
 * in it. A name that is not in the map maps to itself.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIRORA.GUIUtils
{
  public static class NameMapper
  {
    public const string DefaultMapFileName = "Sort.txt";

    public static Dictionary<string, string> LoadMap(string filePath)
    {
      var map = new Dictionary<string, string>();

      // A missing file gives an empty map rather than an error.
      if (File.Exists(filePath))
      {
        using (StreamReader sr = File.OpenText(filePath))
        {
          string line;
          while ((line = sr.ReadLine()) != null)
          {
            // Blank lines, whitespace-only lines and lines starting with # are skipped.
            if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line) || line[0] == '#')
            {
              continue;
            }

            // The split is on single spaces, so "a b extra" maps a to b, while "a  b" yields an
            // empty second token and maps a to "".
            var parts = line.Split(' ');
            if (parts.Count() >= 2)
            {
              var origName = parts[0];
              var mapName = parts[1];
              // A later line for the same original name overwrites the earlier one.
              map[origName] = mapName;
            }
          }
        }
      }

      return map;
    }

    public static string GetMappedName(Dictionary<string, string> map, string origName)
    {
      if (!map.TryGetValue(origName, out var mapName))
      {
        mapName = origName;
      }

      return mapName;
    }
  }
}
