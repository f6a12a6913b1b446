/*
 * Exposes a START command whose handler starts dispatcher profiling on the given profiler and
 * prints the outcome on the console.
 */
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
  internal sealed class ActivityOptions {
    public ActivityOptions(SymbolConverter profiler) {
      this.profiler = profiler;
      Cmd = new OptionsSet("START", "Starts profiling.", StartProfiling);
    }

    private readonly SymbolConverter profiler;

    private OptionsSet cmd;

    public OptionsSet Cmd {
      get { return cmd; }
      private set { cmd = value; }
    }

    private void StartProfiling() {
      // If the profiler is already running, return without printing, so a repeated START prints no
      // failure message.
      if (profiler.IsRunning) {
        return;
      }

      System.Console.WriteLine(
          profiler.DeployForm()
              ? "Dispatcher profiling started."
              : "Failed to start dispatcher profiling.");
    }
  }
}
