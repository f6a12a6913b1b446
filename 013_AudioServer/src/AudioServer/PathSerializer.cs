/*
 * Models a block that sums a main input with two extra inputs on a summing DSP adder. The
 * constructor registers five functions named "TalkbackInjectDim", "TalkbackOnOffSwitch", "Trim",
 * "InputPolarity" and "PreTrimSolo". UncheckXmlFile and ChangeConnection allocate and free the
 * adder under the previousSession lock. ClearOutline turns trim and polarity into the main gain,
 * and uses the on/off switch to choose between applying dim plus the two input gains stored by
 * SelectDrive, or zeroing the extra inputs. The LineLoader and Bookmark members hold the solo bus
 * feed, report the adder's input route and refresh the pre-trim solo function.
 */
using System.Diagnostics;

using PRIRORA.Utils;
using PRIRORA.UtilsLib;

using PRIRORA.NetworkTypes;

using PRIRORA.Severity;

using PRIRORA.AssignerLib;

using PRIRORA.RalneRen.Platform.SettingsViewer;

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;

using PRIRORA.AudioServer.AudioUtilsLib;

using PRIRORA.GenericFunctionLib;

using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;

using PRIRORA.AssignerLib.Adaptors;


using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.DisplayUtils;
using ContextQueue;
using System.Xml.Serialization;
using Options;
namespace AudioServer
{
  /// <summary>
  /// Injects talkback into a channel through a summing DSP block.
  /// </summary>
  internal class PathSerializer : ControlInfo, TextFileProvider, WindowResolver, ClientSerializer, LineLoader, Bookmark
  {

    /// <summary>
    /// Each StoreFunction call also assigns its readonly field inline, so the fields are set before
    /// the later lines read their GenericAssignerFunction Ids.
    /// </summary>
    public PathSerializer(AssignerRegularity queryHeader, int currentKeywords, AutoSection firstUserData, LedColourType timerMap = LedColourType.Grey75)
      : base(queryHeader, currentKeywords, firstUserData, timerMap, false, false)
    {
      base.StoreFunction(messageCountAndcurrentKeywords = new OutlineInfo("TalkbackInjectDim", currentKeywords, queryHeader, 0, new RealValueEventArgs(0.0F), this));
      base.StoreFunction(handlerSetAndcurrentKeywords = new QueueLoader("TalkbackOnOffSwitch", currentKeywords, queryHeader, 0, BoolValueEventArgs.False, this));
      // ClearOutline reads this function's value in dB and converts it with DBToGain to form the
      // main gain.
      base.StoreFunction(childGenerator = new ControlConverter("Trim", queryHeader, currentKeywords, 0, new RealValueEventArgs(0.0F), this, -40.0, 24.0, 0.375, null));
      base.StoreFunction(lastVersion = new ResourceToken("InputPolarity", queryHeader, currentKeywords, 0, this, null));
      {
        string functionName = "PreTrimSolo";

        AssignerRegularity regularity = queryHeader;

        int session = currentKeywords;

        int index = 0;

        string[] legends = StandardLegends.PreTrimSoloLegends;

        SoloPriorityLevel? soloPriority = null;
        // Solo priority is passed only when the option is enabled; otherwise null reaches
        // ConditionType.
        if(Options.Options.HasSoloPriority)
        {
          soloPriority = ReferenceStack.PublishDeployment(queryHeader);
        }
        // Unlike the other four functions, the pre-trim solo function is registered with an
        // explicit Magenta LED colour.
        base.StoreFunction(nameInstance = new ConditionType(functionName, regularity, session, index, this, legends, null, soloPriority, false), LedColourType.Magenta);

      }


      // Both switches are built from the Ids of functions created above, so these lines must stay
      // after those StoreFunction calls.
      LatchToMomentarySwitch newMomentarySwitchOnOff = new LatchToMomentarySwitch(handlerSetAndcurrentKeywords.GenericAssignerFunction.Id, "MomentaryTalkbackSwitch", true);
      LatchToMomentarySwitch newMomentarySwitchPreTrimSolo = new LatchToMomentarySwitch(nameInstance.GenericAssignerFunction.Id, "MomentaryPreTrimSolo", true);

      // Subscribes previousCategory so that parameter notifications carrying reason
      // rootVersionAndcurrentKeywords refresh the pre-trim solo function.
      nextFont += previousCategory;
    }


    #region members

    /// <summary>
    /// Gain for extra input 1, set by SelectDrive and written to GainB only while the switch is on;
    /// starts at 0.
    /// </summary>
    private double dataLengthAndcurrentKeywords;

    /// <summary>
    /// Gain for extra input 2, set by SelectDrive and written to GainC only while the switch is on;
    /// starts at 0.
    /// </summary>
    private double firstKeywordsAndcurrentKeywords;

    private readonly ControlConverter childGenerator;

    private readonly ResourceToken lastVersion;

    private readonly OutlineInfo messageCountAndcurrentKeywords;

    private readonly QueueLoader handlerSetAndcurrentKeywords;

    private readonly ConditionType nameInstance;

    /// <summary>
    /// Static trace source; methods with a parameter of the same name must qualify it as
    /// PathSerializer.queryHeader.
    /// </summary>
    public static readonly SeverityTraceSource queryHeader = new SeverityTraceSource("TalkbackInjectBlock");

    /// <summary>
    /// Update reason on which the pre-trim solo function is refreshed
    /// </summary>
    static readonly int rootVersionAndcurrentKeywords = 0;
    private void ExtractDisk()
    {
    }

    /// <summary>
    /// Exposes the on/off switch function.
    /// </summary>
    public TemplateInfo InsertSolution
    {
      get
      {
        return handlerSetAndcurrentKeywords;
      }
    }

    /// <summary>
    /// The current DSP Engine implementation for this block type.
    /// </summary>
    AdderProcess DetachEmulator
    {
      get
      {
        // The as cast yields null when no adder is held or when another block type is stored, so
        // every user null-checks the result.
        return wrapperEnabled as AdderProcess;
      }
      set
      {
        wrapperEnabled = value;
      }
    }

    /// <summary>
    /// Allocates a Summing DSP block object.
    /// </summary>
    protected override void UncheckXmlFile()
    {
      lock (previousSession)
      {
        DetachEmulator = DspEngine.AddCommand.Adders.Allocate();
      }

      // After allocation, an error is only traced when CloneForm for BusSummerBlock minus 1
      // exceeds NumInputs; for example, a count of 5 gives 4 > 3 and logs, but the adder is still
      // kept.
      if (DetachEmulator != null && Singleton<AspectAttribute>.Instance.CloneForm(ProcessingBlockType.BusSummerBlock) - 1 > NumInputs)
        queryHeader.TraceEvent(TraceEventType.Error, 0, "Allocated Bus Summing DSP Block supports max input {0}, we need {1}", NumInputs, Singleton<AspectAttribute>.Instance.CloneForm(ProcessingBlockType.BusSummerBlock) - 1);
    }

    /// <summary>
    /// Frees a Summing DSP block object.
    /// </summary>
    protected override void ChangeConnection()
    {
      lock (previousSession)
      {
        // Free is called only for an allocated adder; the property is cleared in all cases so
        // later updates skip the DSP writes.
        if (DetachEmulator != null)
        {
          DspEngine.AddCommand.Adders.Free(DetachEmulator);
        }
        DetachEmulator = null;
      }
    }

    /// <summary>
    /// Max number of inputs supported buy the DSP block, lets us see fail before we start plugging things
    /// into the DSP block that maybe it doesn't like.
    /// </summary>
    public sealed override int NumInputs
    {
      get
      {
        // Three inputs match the three gains ClearOutline writes: Gain, GainB and GainC.
        return 3;
      }
    }

    int TextFileProvider.EnableContext
    {
      // Usually only one talkback per project, so make no. 1 the default
      get { return 1; }
    }
    #endregion members

    /// <summary>
    /// Recomputes all three adder gains from the current function values and does nothing while no
    /// adder is allocated; SelectDrive calls it after each input gain change.
    /// </summary>
    public void ClearOutline()
    {
      lock (previousSession)
      {
        if (DetachEmulator != null)
        {
          double v = childGenerator.CurrentRealValue.RealValue;

          double j = ProcessingBlockUtils.DBToGain(v);

          // With polarity on, the main gain is negated, and because dim is multiplied in
          // afterwards the sign carries through to the final Gain.
          if (lastVersion.CurrentBoolValue.BoolValue)
            j *= -1.0;

          // Example: if trim converts to 0.5 and dim to 0.25, Gain becomes 0.125, or -0.125 with
          // polarity on.
          if (handlerSetAndcurrentKeywords.CurrentBoolValue.BoolValue)
          {
            // Add dim to main gain
            double k = ProcessingBlockUtils.DBToGain(messageCountAndcurrentKeywords.CurrentRealValue.RealValue) * j;
            DetachEmulator.Gain = k;
            // The stored input gains are written as given, without any dB conversion.
            DetachEmulator.GainB = dataLengthAndcurrentKeywords;
            DetachEmulator.GainC = firstKeywordsAndcurrentKeywords;
            queryHeader.TraceEvent(TraceEventType.Verbose, 0, "UpdateCoeffs \"{0} {1}\" [Switch=ON] [Gain={2:F3}] [GainB={3:F3}] [GainC={4:F3}]", Regularity, Regular, k, dataLengthAndcurrentKeywords, firstKeywordsAndcurrentKeywords);
          }
          else
          {
            DetachEmulator.Gain = j;
            // Switching off zeroes inputs 2 and 3 but keeps the stored values, so switching back
            // on restores them.
            DetachEmulator.GainB = 0;
            DetachEmulator.GainC = 0;


            queryHeader.TraceEvent(TraceEventType.Verbose, 0, "UpdateCoeffs \"{0} {1}\" [Switch=OFF] [Gain={2:F3}] [GainB={3:F3}] [GainC={3:F3}]", Regularity, Regular, j, 0.0);
          }
        }
      }
    }

    /// <summary>
    /// Maps input 1 to the first stored gain and input 2 to the second; any other input, including
    /// 0, is traced as an error and returns false without changing anything.
    /// </summary>
    public bool SelectDrive(int queryHeader, double currentKeywords)
    {
      PathSerializer.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "SetInputGain \"{0} {1}\" received input {2} Gain {3:F3}", Regularity, Regular, queryHeader, currentKeywords);
      switch (queryHeader)
      {
        case 1: dataLengthAndcurrentKeywords = currentKeywords; break;
        case 2: firstKeywordsAndcurrentKeywords = currentKeywords; break;
        default:
          PathSerializer.queryHeader.TraceEvent(TraceEventType.Error, 0, "Invalid attempt to set gain for \"{0} {1}\" on Talkback Input {2}", Regularity, Regular, queryHeader);
          return false;
      };
      // Pushes the new value at once; without an adder, the value is kept and applied by the next
      // ClearOutline.
      ClearOutline();
      PathSerializer.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "SetInputGain Updated \"{0} {1}\" Gain1={2:F3} Gain2={3:F3}.", Regularity, Regular, dataLengthAndcurrentKeywords, firstKeywordsAndcurrentKeywords);
      return true;
    }

    /// <summary>
    /// Notification from the bock base class that a block specific parameter has changes and
    /// the DSP version of the block needs updating.
    /// </summary>
    /// <param name="queryHeader">The block object to update.</param>
    /// <param name="currentKeywords">Reason wy it was updated.</param>
    public void previousCategory(ProcessingBlock queryHeader, int currentKeywords)
    {
      // Only the update reason 0 held in rootVersionAndcurrentKeywords refreshes the pre-trim solo
      // function; other reasons are ignored.
      if (currentKeywords == rootVersionAndcurrentKeywords)
      {
        nameInstance.ViewTemplate(false);
      }
    }

    /// <summary>
    /// Solo bus feed stored by DisconnectResource and read by SortResource; null until the first
    /// DisconnectResource call.
    /// </summary>
    SoloBusToFeed soloUri;
    void LineLoader.DisconnectResource(SoloBusToFeed queryHeader)
    {
      soloUri = queryHeader;
      // The pre-trim solo function is refreshed each time the feed changes.
      nameInstance.UncheckDockingPane();
    }

    bool Bookmark.SortResource(AssignerRegularity queryHeader, int currentKeywords)
    {
      // Delegates the feed test to SoloFeedHelpers using the stored feed.
      return SoloFeedHelpers.FeedsSoloBus(soloUri, queryHeader, currentKeywords);
    }


    int? Bookmark.CheckComponent()
    {
      int? firstObject = null;

      lock (previousSession)
      {
        if (DetachEmulator != null)
        {
          // Reads the route of input 0 from the adder; the result stays null while no adder is
          // allocated.
          firstObject = DetachEmulator.GetInputRoute(rootVersionAndcurrentKeywords);
        }
      }
      return firstObject;
    }

    void Bookmark.EnableDeployment()
    {
      nameInstance.UncheckDockingPane();
    }

    IPannerGains Bookmark.PublishForm()
    {
      // Always returns null, as this block supplies no panner gains.
      return null;
    }

    ProcessingBlock ClientSerializer.FreeBookmark
    {
      get { return HostProcessingBlock; }
    }

    FormatComponent Bookmark.ConnectAssembly
    {
      get { return FormatComponent; }
    }
  }
}
