/*
 * Provides a ConMon command that sets the client's control message timeout when given a number of
 * milliseconds and otherwise prints the current value.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class ControlMessageTimeoutCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
    {
        const string TimeoutArgumentName = "timeoutMs";


        public ControlMessageTimeoutCommand()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                return new Cmd("ControlMessageTimeout", "Set/show the control message timeout in msecs.", SetOrShowTimeout, new OptionalArgument(TimeoutArgumentName, "The timeout to set in msecs."));
            }
        }

        static void SetOrShowTimeout(UserArgumentValues args)
        {
            // The timeout is set only when the argument is present and the uint conversion
            // succeeds. An absent or unconvertible value, such as "abc", falls through to printing
            // the current timeout, with no error message.
            if (args.ArgumentIsPresent(TimeoutArgumentName) && args.GetUInt32ValueForArgument(TimeoutArgumentName, out uint timeoutMs))
            {
                Console.WriteLine(string.Format("Setting control message timeout to {0} msec", timeoutMs));
                DanteAPI.ConMonClient.ControlMessageTimeoutMs = timeoutMs;
            }
            else
            {
                Console.WriteLine(string.Format("Control message timeout is {0} msec", DanteAPI.ConMonClient.ControlMessageTimeoutMs));
            }
        }
    }
}
