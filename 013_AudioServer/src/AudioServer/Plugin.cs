/*
 * Plugin builds one toggle assigner for each of three transfer-function analyser graphs, plus a
 * "Cycle" trigger, all driven through a single PageSerializer that is registered with the
 * DirectoryAttribute. A press on a graph's toggle goes through ConnectDatabase. That method uses
 * the serializer's DeleteSymbol result as the graph's current state and calls QuoteEditor or
 * ViewCondition to change it. CloseBookmark copies those states to the toggles' LEDs. The
 * serializer has to exist before any assigner is created, because Cycle binds its PrintTextFile
 * and the constructor ends by calling CloseBookmark.
 */
namespace AudioServer
{
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.AssignerLib;
  using PRIRORA.NetworkTypes;

  internal class Plugin
  {
    /// <summary>
    /// ConnectDatabase and CloseBookmark both walk this set, and CloseBookmark indexes
    /// containerDisposed with every entry, so each graph listed here needs an assigner registered
    /// in the constructor.
    /// </summary>
    private static readonly TfAnalyserGraph[] cancelAvailable =
      {
        TfAnalyserGraph.TfAnalyser1Mag,
        TfAnalyserGraph.TfAnalyser1Phase,
        TfAnalyserGraph.TfAnalyser2Mag
      };

    /// <summary>
    /// These are the legends for each graph's toggle; the IR entry supplies a single legend.
    /// </summary>
    private static readonly Dictionary<TfAnalyserGraph, string[]> sessionPosition =
      new Dictionary<TfAnalyserGraph, string[]>
        {
          { TfAnalyserGraph.TfAnalyser1Mag, new[] { "M", "TF Magnitude" } },
          { TfAnalyserGraph.TfAnalyser1Phase, new[] { "P", "TF Phase" } },
          { TfAnalyserGraph.TfAnalyser2Mag, new[] { "IR" } }
        };

    // Cycle
    private static readonly string[] generatorInstance = { "Cyc", "Cycle" };

    /// <summary>
    /// The constructor fills this with exactly one assigner per graph in cancelAvailable, and
    /// CloseBookmark later reads it.
    /// </summary>
    private readonly Dictionary<TfAnalyserGraph, PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction>
      containerDisposed = new Dictionary<TfAnalyserGraph, PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction>();

    private readonly PageSerializer parentUri;

    /// <summary>
    /// The parameters reuse the static field names. Inside the constructor, Plugin.sessionPosition
    /// and Plugin.generatorInstance refer to the static tables, and this.parentUri refers to the
    /// serializer field.
    /// </summary>
    public Plugin(
      string parentUri,
      AssignerRegularity cancelAvailable,
      int containerDisposed,
      int sessionPosition,
      DirectoryAttribute generatorInstance,
      bool valuesPosition = false)
    {
      // The serializer is stored in the field inside this call's argument, so it is set before the
      // assigners that follow refer to it.
      generatorInstance.InsertReference(this.parentUri =
      new PageSerializer(
          parentUri,
          cancelAvailable,
          containerDisposed,
          sessionPosition,
          this,
          generatorInstance.AllocateNetwork,
          valuesPosition));

      // Create the assigners.

      // Mag
      generatorInstance.AllocateDrive(
      this.containerDisposed[TfAnalyserGraph.TfAnalyser1Mag] =
          new EventTriggerSwitchAssignerFunction(
            parentUri + ".Mag",
            cancelAvailable,
            containerDisposed,
            sessionPosition,
            Plugin.sessionPosition[TfAnalyserGraph.TfAnalyser1Mag],
            this.GenerateAssembly));

      // Phase
      generatorInstance.AllocateDrive(
      this.containerDisposed[TfAnalyserGraph.TfAnalyser1Phase] =
      new EventTriggerSwitchAssignerFunction(
            parentUri + ".Phase",
            cancelAvailable,
            containerDisposed,
            sessionPosition,
            Plugin.sessionPosition[TfAnalyserGraph.TfAnalyser1Phase],
            this.DisconnectPage));

      // IR
      generatorInstance.AllocateDrive(
      this.containerDisposed[TfAnalyserGraph.TfAnalyser2Mag] =
      new EventTriggerSwitchAssignerFunction(
            parentUri + ".Ir",
            cancelAvailable,
            containerDisposed,
            sessionPosition,
            Plugin.sessionPosition[TfAnalyserGraph.TfAnalyser2Mag],
            this.ViewServer));

      // Cycle
      generatorInstance.AllocateDrive(
          new LedEventTriggerSwitchAssignerFunction(
            parentUri + ".Cycle",
            cancelAvailable,
            containerDisposed,
            sessionPosition,
            Plugin.generatorInstance,
            this.parentUri.PrintTextFile,
            LedStatus.Flash,
            LedStatus.On));

      // Send LED updates.
      this.CloseBookmark();
    }


    private void GenerateAssembly()
    {
      this.ConnectDatabase(TfAnalyserGraph.TfAnalyser1Mag);
    }

    private void DisconnectPage()
    {
      this.ConnectDatabase(TfAnalyserGraph.TfAnalyser1Phase);
    }

    private void ViewServer()
    {
      this.ConnectDatabase(TfAnalyserGraph.TfAnalyser2Mag);
    }

    /// <summary>
    /// QuoteEditor runs only when this graph and at least one other graph both report true. For
    /// example, if only Mag is true, pressing Mag finds Phase and IR false and does nothing. If the
    /// graph reports false, ViewCondition runs.
    /// </summary>
    private void ConnectDatabase(TfAnalyserGraph parentUri)
    {
      if (this.parentUri.DeleteSymbol(parentUri))
      {
        // Any skips the pressed graph itself and stops at the first other graph that reports true.
        if (cancelAvailable.Any(other => other != parentUri && this.parentUri.DeleteSymbol(other)))
        {
          this.parentUri.QuoteEditor(parentUri);
        }
      }
      else
      {
        this.parentUri.ViewCondition(parentUri);
      }
    }

    public void CloseBookmark()
    {
      foreach (var optn in cancelAvailable)
      {
        // Each LED is set On or Off from the same DeleteSymbol state that ConnectDatabase tests.
        this.containerDisposed[optn].SendToDisplays(
          this.parentUri.DeleteSymbol(optn) ? LedValueEventArgs.On : LedValueEventArgs.Off);
      }
    }
  }
}
