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
            Singleton<Interp>.Instance.GetInt(out diagnosticDelayMs);
            // A negative entry is reported rather than cast to uint.
            if (diagnosticDelayMs < 0)
            {
                Console.WriteLine("Time in ms parameter must not be negative");
                return;
            }
            Client.SetMessageThreadDiagnosticDelay((uint)diagnosticDelayMs);
        }
    }
}
