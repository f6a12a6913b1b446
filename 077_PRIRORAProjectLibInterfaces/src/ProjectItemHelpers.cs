/*
 * Writes an item's name, file name, unsaved flag and major.minor version (for example "2.1") to
 * the console, one line each, each line starting with the caller's preamble.
 */
using System;

namespace PRIRORA.ProjectLib.Interfaces
{
    public class ProjectItemHelpers
    {
        public static void Show(IProjectItem item, string preamble)
        {
            Console.WriteLine(preamble + "Name: \"" + item.Name()           + "\"");
            Console.WriteLine(preamble + "FileName: \"" + item.FileName()   + "\"");
            Console.WriteLine($"{preamble}UnsavedData: {item.UnsavedData()}");
            Console.WriteLine($"{preamble}Version: {item.DataMajorVersion()}.{item.DataMinorVersion()}");
        }
    }
}
