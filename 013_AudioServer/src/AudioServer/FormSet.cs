/*
 * Offers one press switch for each of the Mag, Phase and Ir graphs of a frequency analyser, plus a
 * flashing Cycle switch. The constructor registers a PackageFactory with the owning
 * ResourceDictionary, creates the three graph switches and the Cycle switch, and then sets the
 * graph LEDs. A graph press goes through BatchBuildEmulator, which treats RegisterMemory as the
 * graph's on state: a graph that is off is added, and a graph that is on is removed only while
 * another graph is also on, so the last graph left on cannot be removed. BatchBuildEmulator leaves
 * the LEDs alone; the public DeployCommand sets each switch's LED from RegisterMemory.
 */
namespace AudioServer {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using GenericFunction = PRIRORA.GenericFunctionLib.GenericFunction;
  using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;
  using AutoSection = PRIRORA.NetworkTypes.AutoSection;
  using EventTriggerSwitchAssignerFunction = PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction;
  using TfAnalyserGraph = PRIRORA.NetworkTypes.TfAnalyserGraph;
  using LedColourType = PRIRORA.NetworkTypes.LedColourType;
  using DisableableAssignerFunction = PRIRORA.AssignerLib.DisableableAssignerFunction;
  using LedStatus = PRIRORA.NetworkTypes.LedStatus;
  using LedEventTriggerSwitchAssignerFunction = PRIRORA.AssignerLib.LedEventTriggerSwitchAssignerFunction;
  using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;
  using LedValueEventArgs = PRIRORA.NetworkTypes.LedValueEventArgs;

  /// Function set for Frequency Analyser graph selector.
  class FormSet {
    /// <summary>
    /// Factory holding the graph state; every press handler and DeployCommand read or change it.
    /// </summary>
    private readonly PackageFactory nameToken;
    /// <summary>
    /// Switch for each graph, used by DeployCommand to set its LED.
    /// </summary>
    private readonly Dictionary<PRIRORA.NetworkTypes.TfAnalyserGraph, PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction> syncObjectLength = new Dictionary<PRIRORA.NetworkTypes.TfAnalyserGraph, PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction>();

    /// <summary>
    /// Initialises a new instance of the FormSet class.
    /// </summary>
    /// <param name="nameToken">Base name for the function</param>
    public FormSet(string nameToken, PRIRORA.NetworkTypes.AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords,
        ResourceDictionary activeNames, bool colorEnabled = false) {
      // The optional flag is used only by the PackageFactory.
      activeNames.StoreFunction(this.nameToken = new PackageFactory(nameToken, reasonCount, syncObjectLength, activeKeywords, this, activeNames.AutoSection, colorEnabled));
      // The locals eu, fh and fu all refer to activeNames, so all three graph switches go to the
      // same set.
      ResourceDictionary eu = activeNames;
      ResourceDictionary fh;
      ResourceDictionary fu;
      PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction o;
      // Each switch takes its aliases from activeKeywords and its own press handler; the three LED
      // status arguments are left without values.
      this.syncObjectLength[PRIRORA.NetworkTypes.TfAnalyserGraph.Mag] = o = new PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction(
          nameToken+ ".Mag", reasonCount, syncObjectLength, activeKeywords, FormSet.activeKeywords[PRIRORA.NetworkTypes.TfAnalyserGraph.Mag],
          this.DisposeGroup, new PRIRORA.NetworkTypes.LedStatus?(), new PRIRORA.NetworkTypes.LedStatus?(), new PRIRORA.NetworkTypes.LedStatus?(), PRIRORA.NetworkTypes.LedColourType.NotSet);
      eu.StoreAssignerFunction(o);
      fh = activeNames;
      this.syncObjectLength[PRIRORA.NetworkTypes.TfAnalyserGraph.Phase] = o = new PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction(
          nameToken+ ".Phase", reasonCount, syncObjectLength, activeKeywords, FormSet.activeKeywords[PRIRORA.NetworkTypes.TfAnalyserGraph.Phase],
          this.QuoteActivity, new PRIRORA.NetworkTypes.LedStatus?(), new PRIRORA.NetworkTypes.LedStatus?(), new PRIRORA.NetworkTypes.LedStatus?(), PRIRORA.NetworkTypes.LedColourType.NotSet);
      fh.StoreAssignerFunction(o);
      fu = activeNames;
      this.syncObjectLength[PRIRORA.NetworkTypes.TfAnalyserGraph.Ir] = o = new PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction(
          nameToken+ ".Ir", reasonCount, syncObjectLength, activeKeywords, FormSet.activeKeywords[PRIRORA.NetworkTypes.TfAnalyserGraph.Ir],
          this.DisposeStream, new PRIRORA.NetworkTypes.LedStatus?(), new PRIRORA.NetworkTypes.LedStatus?(), new PRIRORA.NetworkTypes.LedStatus?(), PRIRORA.NetworkTypes.LedColourType.NotSet);
      fu.StoreAssignerFunction(o);
      // Cycle calls IncreaseDeployment on the factory directly, bypassing BatchBuildEmulator and
      // its last-graph rule.
      activeNames.StoreAssignerFunction(new PRIRORA.AssignerLib.LedEventTriggerSwitchAssignerFunction(nameToken+ ".Cycle", reasonCount, syncObjectLength, activeKeywords, FormSet.activeNames, new Action(this.nameToken.IncreaseDeployment),
          PRIRORA.NetworkTypes.LedStatus.Flash, PRIRORA.NetworkTypes.LedStatus.Off, PRIRORA.NetworkTypes.LedColourType.NotSet));
      // Brings the LEDs in line with the factory's starting state.
      DeployCommand();
    }
    /// <summary>
    /// Fixed order of graphs, walked by DeployCommand and searched for another graph that is on.
    /// </summary>
    private static readonly PRIRORA.NetworkTypes.TfAnalyserGraph[] reasonCount = new PRIRORA.NetworkTypes.TfAnalyserGraph[]{
        PRIRORA.NetworkTypes.TfAnalyserGraph.Mag, PRIRORA.NetworkTypes.TfAnalyserGraph.Phase, PRIRORA.NetworkTypes.TfAnalyserGraph.Ir
      };
    /// <summary>
    /// Alias names for each graph's switch; the constructor indexes this table by each graph.
    /// </summary>
    private static readonly Dictionary<PRIRORA.NetworkTypes.TfAnalyserGraph, string[]> activeKeywords = new Dictionary<PRIRORA.NetworkTypes.TfAnalyserGraph, string[]>{
         {
            PRIRORA.NetworkTypes.TfAnalyserGraph.Mag, new string[]{
                "M", "TF Magnitude"}
          }, {
            PRIRORA.NetworkTypes.TfAnalyserGraph.Phase, new string[]{
                "P", "TF Phase"}
          }, {
            PRIRORA.NetworkTypes.TfAnalyserGraph.Ir, new string[]{"IR"}
          }
      };

    private static readonly string[] activeNames = new string[]{
        "Cyc", "Cycle"}
      ;

    private void DisposeGroup() {
      BatchBuildEmulator(PRIRORA.NetworkTypes.TfAnalyserGraph.Mag);
    }

    private void QuoteActivity() {
      BatchBuildEmulator(PRIRORA.NetworkTypes.TfAnalyserGraph.Phase);
    }

    private void DisposeStream() {
      BatchBuildEmulator(PRIRORA.NetworkTypes.TfAnalyserGraph.Ir);
    }

    /// <summary>
    /// Example: with only Mag on, pressing Mag finds no other graph on, so nothing changes; with
    /// Phase also on, Mag is removed. Pressing a graph that is off always adds it.
    /// </summary>
    private void BatchBuildEmulator(PRIRORA.NetworkTypes.TfAnalyserGraph nameToken) {
      OutlineSet d = new OutlineSet();
      d.nameToken = nameToken;
      d.reasonCount = this;
      if (this.nameToken.RegisterMemory(d.nameToken)) {
        if (FormSet.reasonCount.Any(d.CheckComponent)) {
          this.nameToken.RemoveSelection(d.nameToken);
          return;
        }
      } else {
        this.nameToken.AttachPackage(d.nameToken);
      }
    }
    public void DeployCommand() {
      foreach (TfAnalyserGraph t in reasonCount) {
        // A graph's LED is On while RegisterMemory reports it, otherwise Off.
        syncObjectLength[t].SendToDisplays(nameToken.RegisterMemory(t)? PRIRORA.NetworkTypes.LedValueEventArgs.On: PRIRORA.NetworkTypes.LedValueEventArgs.Off);
      }
    }

    /// <summary>
    /// Holds the pressed graph and its owner for the Any predicate in BatchBuildEmulator.
    /// </summary>
    private sealed class OutlineSet {
      public TfAnalyserGraph nameToken;

      public FormSet reasonCount;
      /// <summary>
      /// True for a graph other than the pressed one that is currently on.
      /// </summary>
      internal bool CheckComponent(TfAnalyserGraph nameToken) {
        return (nameToken != this.nameToken) && reasonCount.nameToken.RegisterMemory(nameToken);
      }
    }
  }
}
