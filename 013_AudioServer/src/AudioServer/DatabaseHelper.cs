/*
 * Builds mix pass names: the static members return a fixed label or timestamped labels, and
 * ChangeVector turns a requested name into a numbered one, using the name it last returned to keep
 * counting.
 */
using System;

namespace AudioServer
{
  internal class DatabaseHelper
  {
    private string lastBaseName;
    private string lastName;
    private int? lastCounter;

    // Initializes a new instance.
    public DatabaseHelper()
    {
      lastBaseName = null;
      lastName = null;
      lastCounter = null;
    }

    public static string FreeCondition
    {
      get { return "Empty Mix Pass"; }
    }

    public static string ConnectEmulator()
    {
      return String.Format("New Mix ({0})", DateTime.Now);
    }

    public static string JoinCommand()
    {
      return String.Format("Auto Enable MixPass ({0})", DateTime.Now);
    }

    /// <summary>
    /// Return a new unique mix pass name.
    /// </summary>
    public string ChangeVector(string requestedName)
    {
      string baseName;
      int? counter;

      if (requestedName == FreeCondition)
      {
        baseName = "Mix Pass";
        counter = null;
      }
      else if (lastCounter != null && requestedName == lastName)
      {
        // Reached only when the request equals the previous result, so "Take" then "Take.1" gives
        // "Take.1" then "Take.2".
        baseName = lastBaseName;
        counter = lastCounter + 1;
      }
      else
      {
        baseName = requestedName;
        counter = 1;
      }

      string name = counter != null ?
        String.Format("{0}.{1}", baseName, (int)counter) :
        baseName;

      // State is saved on every call, so any other request restarts numbering at 1.
      lastCounter = counter;
      lastBaseName = baseName;
      lastName = name;
      return name;
    }
  }
}
