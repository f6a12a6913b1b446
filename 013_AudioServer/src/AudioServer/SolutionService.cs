/*
 * Represents a stereo flanger-with-panning block. It registers six real-valued control functions
 * covering mix, modulation rate and depth, feedback, and pan rate and depth. It also owns a DSP
 * processing object taken from the engine's flanger-panning pool: SearchFile allocates that object
 * and InsertDomain frees it. Between those two calls, each public update method reads one
 * control's current value, scales it, and writes it to the matching DSP property. Allocation,
 * freeing and every write happen under the same lock, so an update never touches an object while
 * it is being freed.
 */
namespace AudioServer
{
  using PRIRORA.AudioEngineLib;
  using PRIRORA.AudioServer.AudioUtilsLib;
  using PRIRORA.DisplayUtils;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;

  internal class SolutionService : MenuInvoker
  {
    #region Fields

    private readonly CommandFactory dspCC_Mix;

    private readonly ProcessSet dspCC_ModRate;

    private readonly BuilderDictionary dspCC_ModDepth;

    private readonly ControlService dspCC_Feedback;

    private readonly ViewStream dspCC_PanRate;

    private readonly ComponentManager dspCC_PanDepth;

    #endregion

    #region Constructors and Destructor

    public SolutionService(AssignerRegularity nodeId, int hintId, AutoSection spInstance,
      LedColourType parentSvrClientId = LedColourType.Clear)
      : base(nodeId, hintId, spInstance, parentSvrClientId, false, false)
    {
      // Each control is created with the same hint id, node id, offset 0 and this block as owner,
      // then registered with a null second argument. The field keeps a direct reference so the
      // update methods can read the control's current value.
      this.StoreFunction(
        this.dspCC_Mix = new CommandFactory("FlangerPanningMix", hintId, nodeId, 0, this),
        null);
      this.StoreFunction(
        this.dspCC_ModRate = new ProcessSet("FlangerPanningModRate", hintId, nodeId, 0, this),
        null);
      this.StoreFunction(
        this.dspCC_ModDepth = new BuilderDictionary("FlangerPanningModDepth", hintId, nodeId, 0, this),
        null);
      this.StoreFunction(
        this.dspCC_Feedback = new ControlService("FlangerPanningFeedback", hintId, nodeId, 0, this),
        null);
      this.StoreFunction(
        this.dspCC_PanRate = new ViewStream("FlangerPanningPanRate", hintId, nodeId, 0, this),
        null);
      this.StoreFunction(
        this.dspCC_PanDepth = new ComponentManager("FlangerPanningPanDepth", hintId, nodeId, 0, this),
        null);

      this.ClearContext("FlangerPanningIn", true, StubEditor.ActionToken.lastLog, StandardLegends.FxInLegends);
      this.AddResetFunction("FlangerPanningReset");
    }

    #endregion

    #region Public Static Fields

    public static readonly SeverityTraceSource windowCount = new SeverityTraceSource("FlangerPanningBlock");

    #endregion


    #region Private Properties

    private FlangerPanningProcess Processing
    {
      get
      {
        // Returns null when nothing is allocated, and also when the base's stored object is not a
        // FlangerPanningProcess. Every update skips writing in either case.
        return this.querySetAndlastLog as FlangerPanningProcess;
      }

      set
      {
        this.querySetAndlastLog = value;
      }
    }

    #endregion

    #region Protected Methods and Operators

    private void PostConfigure()
    {
    }

    protected override void SearchFile()
    {
      // Taking the lock orders allocation against frees and against the update methods' writes.
      lock (this.logIDAndlastLog)
      {
        this.Processing = DspEngine.AddCommand.FlangersPanning.Allocate();
      }
    }

    /// <summary>
    /// Free Processing channel.
    /// </summary>
    ///
    protected override void InsertDomain()
    {
      lock (this.logIDAndlastLog)
      {
        if (this.Processing != null)
        {
          DspEngine.AddCommand.FlangersPanning.Free(this.Processing);
        }

        // Clearing the reference after freeing makes a repeated call do nothing and stops later
        // updates from writing to an object that is back in the pool.
        this.Processing = null;
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Two outputs and two inputs, so the block works on a stereo pair.
    /// </summary>
    public override int NumOutputs
    {
      get
      {
        return 2;
      }
    }

    public override int NumInputs
    {
      get
      {
        return 2;
      }
    }

    #endregion

    #region Public Methods and Operators

    public void PublishVector()
    {
      lock (this.logIDAndlastLog)
      {
        // The null check sits inside the lock, so the object cannot be freed between the test and
        // the write. With no processing allocated, nothing is written.
        if (this.Processing != null)
        {
          var dB = this.dspCC_Mix.CurrentRealValue.RealValue;
          // The control value is divided by 100 to give the DSP mix ratio: for example, 100 gives
          // 1.0 and 50 gives 0.5.
          double ratio = dB / 100;
          this.Processing.Mix = ratio;

          windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
            "FlangerPanningProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}",
            this.Regularity, this.Regular, dB, ratio);
        }
      }
    }

    public void ReplaceTextFile()
    {
      lock (this.logIDAndlastLog)
      {
        if (this.Processing != null)
        {
          var Hz = this.dspCC_ModRate.CurrentRealValue.RealValue;
          // The rate value is passed through unscaled and only narrowed to float, so 2.5 becomes
          // 2.5f.
          var LfoDelta = (float)Hz;
          this.Processing.LfoDelta = LfoDelta;

          windowCount.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
            "FlangerPanningProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta={3}",
            this.Regularity,
            this.Regular,
            Hz,
            LfoDelta);
        }
      }
    }

    public void LoadBuilder()
    {
      lock (this.logIDAndlastLog)
      {
        if (this.Processing != null)
        {
          double cents = this.dspCC_ModDepth.CurrentRealValue.RealValue;
          // Depth is divided by 100, so 50 writes 0.5.
          var LfoDepth = cents / 100.0;
          this.Processing.LfoDepth = LfoDepth;

          windowCount.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
            "FlangerPanningProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}",
            this.Regularity,
            this.Regular,
            cents,
            LfoDepth);
        }
      }
    }

    public void BatchBuildRegistry()
    {
      lock (this.logIDAndlastLog)
      {
        if (this.Processing != null)
        {
          double fdbk = this.dspCC_Feedback.CurrentRealValue.RealValue;
          // Feedback is also divided by 100, so a value of -70 writes -0.7.
          var Feedback = fdbk / 100.0;
          this.Processing.Feedback = Feedback;

          windowCount.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
            "FlangerPanningProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}",
            this.Regularity,
            this.Regular,
            fdbk,
            Feedback);
        }
      }
    }

    public void CleanAddin()
    {
      lock (this.logIDAndlastLog)
      {
        if (this.Processing != null)
        {
          var panHz = this.dspCC_PanRate.CurrentRealValue.RealValue;
          // Like the modulation rate, the pan rate is only narrowed to float.
          var LfoDeltaPanning = (float)panHz;
          this.Processing.LfoDeltaPanning = LfoDeltaPanning;

          windowCount.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
            "FlangerPanningProcessingBlock.UpdatePanRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODeltaPanning={3}",
            this.Regularity,
            this.Regular,
            panHz,
            LfoDeltaPanning);
        }
      }
    }

    public void InsertForm()
    {
      lock (this.logIDAndlastLog)
      {
        if (this.Processing != null)
        {
          double panCents = this.dspCC_PanDepth.CurrentRealValue.RealValue;
          // Pan depth uses the same divide-by-100 scaling as modulation depth, so 25 writes 0.25.
          var LfoDepthPanning = panCents / 100.0;
          this.Processing.LfoDepthPanning = LfoDepthPanning;

          windowCount.TraceEvent(
            System.Diagnostics.TraceEventType.Verbose,
            0,
            "FlangerPanningProcessingBlock.UpdatePanDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepthPanning={3}",
            this.Regularity,
            this.Regular,
            panCents,
            LfoDepthPanning);
        }
      }
    }

    #endregion
  }
}
