namespace PRIRORA.AudioEngineLib {
  /// <summary>
  /// Represents the FFT analyser.
  /// </summary>
  public sealed class FftAnalyserProcess : GraphableProcessBlock, IInOutProcess {
    /// <summary>
    /// The size passed to the provider.
    /// </summary>
    public const int variableID = 320;

    /// <summary>
    /// The identifier of the input route.
    /// </summary>
    private readonly int variableCollection;

    /// <summary>
    /// The base identifier of the input route.
    /// </summary>
    private readonly int userDataCollection;

    /// <summary>
    /// The input route.
    /// </summary>
    private int userDataInitialized;

    /// <summary>
    /// The in state.
    /// </summary>
    private bool containerCollection;

    /// <summary>
    /// The offset.
    /// </summary>
    private float logCache;

    /// <summary>
    /// The speed.
    /// </summary>
    private int sessionPosition;

    /// <summary>
    /// Initializes a new instance of the <see cref="FftAnalyserProcess" /> class.
    /// </summary>
    public FftAnalyserProcess(ISendsToConnections urlList, int cancelInitialized) : base(urlList, cancelInitialized, new MeterGraphID(11, cancelInitialized, FftAnalyserProcess.variableID)) {
      // The update identifiers are even numbers, and Check reads back under the odd number above
      // each one, for example 3706 and 3707.
      variableCollection = 3706;
      userDataCollection = FixedRoutes.FFT_ANALYSER_START_SLOT;
      Init();
    }

    /// <summary>
    /// Resets the settings to their defaults.
    /// </summary>
    public override void Init() {
      userDataInitialized = FixedRoutes.SILENCE;
      containerCollection = false;
      // The offset defaults to 1 and the speed to 0. The input route shares the default used by
      // the other modules.
      logCache = 1f;
      sessionPosition = 0;
    }

    /// <summary>
    /// Sends the settings.
    /// </summary>
    /// <param name="urlList">The target of the message.</param>
    public override void ResendMessages(ISendsToConnections urlList) {
      lock (m_lock) {
        // The fields must go out in this order: route id, used, in state, input route, offset,
        // speed.
        var message = TxMessage.Allocate(3700, 128);
        message.AddInt(Num);
        message.AddBool(m_used);
        message.AddBool(containerCollection);
        message.AddInt(userDataInitialized);
        message.AddFloat(logCache);
        message.AddInt(sessionPosition);
        urlList.SendMessage(message, false);
      }
    }

    /// <summary>
    /// Gets the number of routes.
    /// </summary>
    public override int NumInputs => 1;

    /// <summary>
    /// Gets the value 1.
    /// </summary>
    public override int NumOutputs => 1;

    /// <summary>
    /// Sets the input route.
    /// </summary>
    public override void SetInputRoute(int urlList, int cancelInitialized) {
      lock (m_lock) {
        // The index argument is ignored because this module has a single route.
        userDataInitialized = cancelInitialized;
        SendIntMessage(variableCollection, userDataInitialized);
      }
    }

    /// <summary>
    /// Gets the input route.
    /// </summary>
    public override int GetInputRoute(int urlList) {
      lock (m_lock) {
        return userDataInitialized;
      }
    }

    /// <summary>
    /// Gets the identifier of the input route.
    /// </summary>
    public override int GetOutputSlot(int urlList) => userDataCollection + Num;

    /// <summary>
    /// Sets the in state.
    /// </summary>
    public bool InState {
      set {
        lock (m_lock) {
          containerCollection = value;
          SendBoolMessage(3704, containerCollection);
        }
      }
    }

    /// <summary>
    /// Sets the offset.
    /// </summary>
    public float Offset {
      set {
        lock (m_lock) {
          logCache = value;
          SendFloatMessage(3708, logCache);
        }
      }
    }

    /// <summary>
    /// Sets the speed.
    /// </summary>
    public int Speed {
      set {
        lock (m_lock) {
          sessionPosition = value;
          SendIntMessage(3710, sessionPosition);
        }
      }
    }

    /// <summary>
    /// Checks the settings.
    /// </summary>
    public override bool Check(Connection urlList) {
      // The chain stops at the first failed check, so later settings are not checked.
      bool result = CheckBool(urlList, 3703, "FFT Analyser used", m_used);
      result = result && CheckInt(urlList, 3707, "FFT Analyser input route", userDataInitialized);
      result = result && CheckBool(urlList, 3705, "FFT Analyser inState", containerCollection);
      result = result && CheckFloat(urlList, 3709, "FFT Offset", logCache);
      return result && CheckInt(urlList, 3711, "FFT Speed", sessionPosition);
    }
  }
}
