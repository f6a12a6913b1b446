namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;

    using PRIRORA.DanteDotNet.Diagnostics.ConMon;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Sets Diagnostic Message Delay.
    /// </summary>
    sealed class MessageDelayCommand : Command
    {
        public MessageDelayCommand()
        {
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "MsgDelay",
                    "Set Diagnostic Message Delay in MS.",
                    this.SetDelay);
            }
        }

        /// <summary>
        /// Set the delay in ms.
        /// </summary>
        void SetDelay()
        {
            // Without a value the delay is left unchanged.
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                Console.WriteLine("Missing time in ms paramaeter");
                return;
            }

            var diagnosticDelayMs = 0;
            // The parse result is ignored, so unparsable input sends whatever value GetInt leaves,
            // possibly zero.
            Singleton<Interp>.Instance.GetInt(out diagnosticDelayMs);
            // A negative entry is cast to uint and becomes a very large delay, e.g. -1 becomes
            // 4294967295 ms.
            Client.SetMessageThreadDiagnosticDelay((uint)diagnosticDelayMs);
        }
    }
}
