/*
 * Holds a fixed device name and a flag that is true only when the process is neither on a console
 * nor pretending to be on one.
 */
namespace LiveAudioServer
{
    using PRIRORA.UtilsLib;
    using System.ComponentModel.Composition;

    public static class ActivatorManagerBuilderType
    {
        public const string parentName = @"TALBEREN LDE";

        public static bool ClearCommand 
        { 
            get 
            { 
                return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
            } 
        }
    }
}
