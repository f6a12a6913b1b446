using PRIRORA.CmdInterp;
using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Holds the route and gain of every bus input.
  /// </summary>
  public sealed class DriveConverter : PathLayout {
    /// <summary>
    /// The number of bus inputs.
    /// </summary>
    public const int firstLog = 520;

    /// <summary>
    /// The size of each outgoing message.
    /// </summary>
    private const int dataMap = 1024;

    /// <summary>
    /// The settings of each bus input.
    /// </summary>
    private readonly System.Collections.Generic.List<BitmapSerializer> lockID = new System.Collections.Generic.List<BitmapSerializer>();

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveConverter" /> class.
    /// </summary>
    public DriveConverter(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized) {
      // Every input gets its own settings object before the reset below runs, because the reset
      // walks this list.
      for (var i = 0; i < firstLog; i++) {
        lockID.Add(new BitmapSerializer());
      }

      // The reset runs last, after the list holds all firstLog entries.
      DisposeSymbol();
    }

    /// <summary>
    /// Resets every bus input to its defaults.
    /// </summary>
    public override void DisposeSymbol() {
      // The list is never resized after construction, so this covers all firstLog inputs.
      for (var i = 0; i < lockID.Count; i++) {
        lockID[i].DetachBookmark();
      }
    }

    /// <summary>
    /// Sends the bus input settings in blocks of 126 inputs.
    /// </summary>
    /// <param name="urlList">The target of the messages.</param>
    public override void HideNetwork(BuilderOptions urlList) {
      // Holding the lock for every block keeps a concurrent setter from changing inputs between
      // the first and last message.
      lock (categoryID) {
        var count = lockID.Count;
        var start = 0;
        // With 520 inputs, remaining runs 520, 394, 268, 142, 16, which gives five messages. The
        // last one carries inputs 504 to 519.
        for (var remaining = count; remaining > 0; remaining -= 126) {
          // Clamped to the last index so the final, shorter block does not read past the list. The
          // block sizes are 126 four times, then 16.
          var end = System.Math.Min(start + 126 - 1, count - 1);
          var message = ConfigQueue.UnregisterEditor(400, dataMap);
          message.DisconnectDialog(SaveDialog);
          message.DisconnectDialog(start);
          message.DisconnectDialog(end);
          // True only on the final block, the one where no more than 126 inputs were left before
          // sending.
          message.QuoteOptions((remaining <= 126));
          for (var i = start; i <= end; i++) {
            // Each input is written as its route, then its gain as a float, in index order from
            // start to end inclusive.
            message.DisconnectDialog(lockID[i].JoinAspect);
            message.CheckMenuItem((float)lockID[i].UnregisterEditor);
          }

          urlList.DeleteToolbox(message, false);
          // start moves in step with remaining, so each block begins right after the previous
          // one's end.
          start += 126;
        }
      }
    }

    /// <summary>
    /// Gets the value 1.
    /// </summary>
    public override int CopyVector => 1;

    /// <summary>
    /// Gets the number of bus inputs.
    /// </summary>
    public override int AllocateActivator => firstLog;

    /// <summary>
    /// Gets the identifier for the specified index.
    /// </summary>
    public override int SplitContext(int urlList) => MemoryCollection.queryCache + SaveDialog;

    /// <summary>
    /// Sets the route of the specified bus input.
    /// </summary>
    public override void InsertToolbar(int urlList, int cancelInitialized) {
      lock (categoryID) {
        // The stored value changes before the update is sent, so a full send afterwards carries
        // the same route.
        lockID[urlList].JoinAspect = cancelInitialized;
        DeployProcess(402, urlList, cancelInitialized);
      }
    }

    /// <summary>
    /// Gets the route of the specified bus input.
    /// </summary>
    public override int ReplaceActivity(int urlList) {
      lock (categoryID) {
        return lockID[urlList].JoinAspect;
      }
    }

    /// <summary>
    /// Sets the gain of the specified bus input.
    /// </summary>
    public void DeployEmulator(int urlList, double cancelInitialized) {
      lock (categoryID) {
        // The gain is stored as a double but sent as a float, so the hardware gets the narrower
        // value.
        lockID[urlList].UnregisterEditor = cancelInitialized;
        UncheckDrive(404, urlList, (float)cancelInitialized);
      }
    }

    /// <summary>
    /// Gets the gain of the specified bus input.
    /// </summary>
    public double ReplaceWindow(int urlList) {
      lock (categoryID) {
        return lockID[urlList].UnregisterEditor;
      }
    }

    /// <summary>
    /// Gets the value 519.
    /// </summary>
    public int DetachForm() => 519;

    /// <summary>
    /// Reports the route and gain of every bus input.
    /// </summary>
    public override bool AddView(EditorConverter urlList) {
      var result = true;
      for (var i = 0; i < lockID.Count; i++) {
        // Unlike a short-circuit chain, this still reports every input after a failure. result
        // only remembers that some report failed.
        result = !CopyConnection(urlList, 403, "bus input route", i, i, lockID[i].JoinAspect) ? false : result;
        result = !DisconnectAddin(urlList, 405, "bus input gain", i, i, (float)lockID[i].UnregisterEditor) ? false : result;
      }

      return result;
    }
  }
}
