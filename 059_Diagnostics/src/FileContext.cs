/*
 * Exposes a STOP command whose handler stops dispatcher profiling on the given profiler and prints
 * the outcome on the console.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
  internal sealed class FileContext {
    public FileContext(SymbolConverter profiler) {
      this.profiler = profiler;
      Cmd = new OptionsSet("STOP", "Stops profiling.", StopProfiling);
    }

    private readonly SymbolConverter profiler;

    private OptionsSet cmd;

    public OptionsSet Cmd {
      get { return cmd; }
      private set { cmd = value; }
    }

    private void StopProfiling() {
      // If the profiler is not running, return without printing, so a repeated STOP prints no
      // failure message.
      if (!profiler.IsRunning) {
        return;
      }

      System.Console.WriteLine(
          profiler.PublishAction()
              ? "Dispatcher profiling stopped."
              : "Failed to stop dispatcher profiling.");
    }
  }
}
