using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Convenience extension methods, call them directly from
    /// <c>ExecutableCommand</c> instances.
    /// </summary>
    public static class Toolbox
    {
        ///<summary>
        ///Transforms the bool result of an interp.Valid() into a string
        ///</summary>
        public static string ReplaceCondition(this bool nameInstance)
        {
            // Used for flag columns: true prints an X, false prints an empty cell.
            return nameInstance ? "X" : string.Empty;
        }
            
    }
}
