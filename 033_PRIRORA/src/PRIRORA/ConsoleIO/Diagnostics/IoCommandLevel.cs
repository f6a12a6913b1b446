/*
 * Singleton that creates the "IO" command level, adds it to the interpreter singleton, and puts
 * the PARAMControl command under it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO.Diagnostics
{
    public class IoCommandLevel : Singleton<IoCommandLevel>
    {
        private readonly CmdLevel cmdLevel = new CmdLevel("IO", "Commands relating to I/O.");

        public IoCommandLevel()
        {
            // Registration runs in the constructor, so the level joins the interpreter when the
            // singleton is first built.
            Singleton<Interp>.Instance.AddCmd(this.CmdLevel);

            global::ConsoleIO.ParamControlCommand paramControlCommand = new global::ConsoleIO.ParamControlCommand();
            this.CmdLevel.AddCmd(paramControlCommand.Cmd);
        }

        public CmdLevel CmdLevel
        {
            get { return this.cmdLevel; }
        }
    }
}
