/*
 * Owns the three Plus generator controls: band-pass in, band-pass centre frequency and band-pass
 * width. It also creates two preset switches on the centre frequency, at 40 Hz and 1 kHz. The
 * controls are valid only while the generator function is Plus; UpdateValidity runs once at
 * construction and again on every function change. SearchFile takes a Plus DSP process from the
 * engine pool and InsertDomain returns it, both under the same lock as the three writer methods.
 * The writers copy a control's current value into that process and trace it, and they do nothing
 * while no process is held.
 */
using System;
using System.Diagnostics;
using AssignerLib = PRIRORA.AssignerLib;
using AudioEngineLib = PRIRORA.AudioEngineLib;
using AudioUtilsLib = PRIRORA.AudioServer.AudioUtilsLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer {
  // Summary:
  //     User accessible generator control function aggregation class for the plus function
  //     generator.
  internal class DomainDesigner : DriveToken {
    // Summary:
    //     Constructor.
    public DomainDesigner(NetworkTypes.AssignerRegularity regularity, Int32 index, NetworkTypes.AutoSection section,
                           NetworkTypes.LedColourType ledColour = NetworkTypes.LedColourType.Blue)
      : base(regularity, index, section, ledColour, "Plus") {
      StoreFunction(bandPassIn = new VectorToken("GeneratorPlusBandPassIn", regularity, index, 0, 
          this));
      StoreFunction(bandPassCentreFreq = new TeltanexCollection("GeneratorPlusBandPassCentreFreq", regularity, index,
          0, this));
      StoreFunction(bandPassWidth = new StreamEventArgs("GeneratorPlusBandPassBandwidth", regularity, index,
          0, this));
      // Each preset pairs a frequency in Hz with its short and long legends. The switch name is
      // the centre-frequency name plus "." plus the value, so 1000.0 gives
      // "GeneratorPlusBandPassCentreFreq.1000", and selecting the switch applies that value to the
      // centre-frequency function.
      foreach (System.Tuple<double, string[]> preset in new System.Tuple<double, string[]>[] {
        new System.Tuple<double, string[]>(40.0, new string[] { "40Hz", "40Hz Centre" }),
        new System.Tuple<double, string[]>(1000.0, new string[] { "1KHz", "1KHz Centre" })
      })
        new AssignerLib.RealToSwitch("GeneratorPlusBandPassCentreFreq", regularity, index, 0,
                                  string.Concat("GeneratorPlusBandPassCentreFreq", ".", preset.Item1.ToString()), preset.Item2,
                                  preset.Item1, null, null, NetworkTypes.AssignerFunctionLocation.Bottom);
      // Subscribing here means any change of the generator function re-runs UpdateValidity, so the
      // controls follow the function without other callers doing it.
      currentManagerAndlastLog += OnFunctionChanged;
      UpdateValidity();
    }

    private readonly VectorToken bandPassIn;
    private readonly TeltanexCollection bandPassCentreFreq;
    private readonly StreamEventArgs bandPassWidth;

    /// <summary>
    /// The base field is read through `as`, so this is null both when nothing is allocated and when
    /// the field holds some other process type; the writers' null checks cover both cases.
    /// </summary>
    private AudioEngineLib.FunctionGeneratorPlusProcess PlusProcess
    {
        get { return querySetAndlastLog as AudioEngineLib.FunctionGeneratorPlusProcess; }
        set { querySetAndlastLog = value; }
    }

    private void UpdateValidity() {
      // All three controls share one rule: they become valid when FreePane is Plus and invalid for
      // every other generator function.
      bool isPlus = FreePane == NetworkTypes.GeneratorFunction.Plus;
      bandPassIn.GenericAssignerFunction.SetValidity(isPlus);
      bandPassCentreFreq.GenericAssignerFunction.SetValidity(isPlus);
      bandPassWidth.GenericAssignerFunction.SetValidity(isPlus);
    }

    private void OnFunctionChanged() {
      UpdateValidity();
    }

    protected override void SearchFile() {
      // Allocation is done under the lock the writers use, so a write never sees a process that is
      // only half assigned.
      lock (logIDAndlastLog) {
        PlusProcess = AudioUtilsLib.DspEngine.AddCommand.FunctionGeneratorPluses.Allocate();
      }
    }

    protected override void InsertDomain() {
      lock (logIDAndlastLog) {
        // Free is called only for a held process, and the field is cleared afterwards. A second
        // call then frees nothing, and later writes are skipped.
        if (PlusProcess != null) {
          AudioUtilsLib.DspEngine.AddCommand.FunctionGeneratorPluses.Free(PlusProcess);
        }
        PlusProcess = null;
      }
    }

    public void ExitResource() {
      lock (logIDAndlastLog) {
        // If the Plus DSP block is available, write function value to the DSP variable
        if (PlusProcess != null) {
          bool value = bandPassIn.CurrentBoolValue.BoolValue;
          // The value is written and then read back for the trace, so the log shows what the DSP
          // variable actually holds.
          PlusProcess.BandPassInState = value;
          DriveToken.lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdateBandPassInState() called "
            + "for \"{0} {1}\". Function value {2}, written DSP value {3}", Regularity, 
            Regular, value, PlusProcess.BandPassInState);
        }
      }
    }

    public void RemoveMemory() {
      lock (logIDAndlastLog) {
        // If the Plus DSP block is available, write function value to the DSP variable
        if (PlusProcess != null) {
          double value = bandPassCentreFreq.CurrentRealValue.RealValue;
          // The DSP variable is single precision, so the double is narrowed, for example 1000.0
          // becomes 1000f.
          PlusProcess.BandPassCentreFreqHz = (float)value;
          DriveToken.lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdateBandPassCentreFreq() called "
            + "for \"{0} {1}\". Function value {2}, written DSP value {3}", Regularity, 
            Regular, value, PlusProcess.BandPassCentreFreqHz);
        }
      }
    }

    public void UncheckDatabase() {
      lock (logIDAndlastLog) {
        // If the Plus DSP block is available, write function value to the DSP variable
        if (PlusProcess != null) {
          double value = bandPassWidth.CurrentRealValue.RealValue;
          // Width is held in octaves, as the DSP property name shows, and is narrowed to float in
          // the same way as the centre frequency.
          PlusProcess.BandPassWidthOct = (float)value;
          DriveToken.lockCache.TraceEvent(TraceEventType.Verbose, 0, "UpdateBandPassWidth() called "
            + "for \"{0} {1}\". Function value {2}, written DSP value {3}", Regularity, 
            Regular, value, PlusProcess.BandPassWidthOct);
        }
      }
    }
  }
}
