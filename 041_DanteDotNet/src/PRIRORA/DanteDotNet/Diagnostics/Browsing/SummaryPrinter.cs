/*
 * Prints a table of Dante browsing activity counters to the console and compares them with the
 * snapshot taken at the previous call. Each call reads the browser's current snapshot. If an
 * earlier snapshot exists and the difference shows activity, the earlier snapshot and the
 * difference are added as extra rows. The stored snapshot is replaced at the end of every call,
 * all under a lock so concurrent calls cannot interleave output or state.
 */
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
  /// <summary>Class printing Dante browsing summary.</summary>
  public sealed class SummaryPrinter
  {
    #region Private enumerations

    /// <summary>
    /// The declaration order sets the printed row order, because rows are sorted by label: current,
    /// then last, then difference.
    /// </summary>
    private enum SnapshotLabel
    {
      Current,
      Last,
      Difference
    }

    #endregion


    #region Private fields

    private ActivitySnapshot lastSnapshot;

    private readonly object syncRoot = new object();

    #endregion

    #region Public methods

    /// <summary>Prints current Dante browsing summary (last and the difference).</summary>
    public void PrintSummaryToConsole()
    {
      lock(syncRoot)
      {
        // Maps each row's snapshot to its label, which the first column reads back for display.
        Dictionary<ActivitySnapshot, SnapshotLabel> labels = new Dictionary<ActivitySnapshot, SnapshotLabel>();
        Console.WriteLine("Dante browsing summary (browsing start time: {0}).", DanteAPI.Browser.BuildTime);

        ActivitySnapshot current = DanteAPI.Browser.ActivitySnapshot;
        labels.Add(current, SnapshotLabel.Current);
        if(lastSnapshot != null)
        {
          ActivitySnapshot difference = current.Subtract(lastSnapshot);
          // When nothing changed, only the current row is printed.
          if(difference.AnyActivity)
          {
            labels.Add(lastSnapshot, SnapshotLabel.Last);
            labels.Add(difference, SnapshotLabel.Difference);
          }
        }

        Console.WriteLine(new Tabulator<ActivitySnapshot>(new ColumnDefinition<ActivitySnapshot>[]
        {
          new ColumnDefinition<ActivitySnapshot>(string.Empty, snapshot => labels[snapshot]),
          new ColumnDefinition<ActivitySnapshot>("time", snapshot => snapshot.Timestamp.TimeOfDay),
          new ColumnDefinition<ActivitySnapshot>("net", snapshot => snapshot.NetworkChangeCount),
          new ColumnDefinition<ActivitySnapshot>("nodes", snapshot => snapshot.NodeChangeCount),
          new ColumnDefinition<ActivitySnapshot>("adds", snapshot => snapshot.NodeAdditionCount),
          new ColumnDefinition<ActivitySnapshot>("mods", snapshot => snapshot.NodeModificationCount),
          new ColumnDefinition<ActivitySnapshot>("rems", snapshot => snapshot.NodeRemovalCount),
          new ColumnDefinition<ActivitySnapshot>("socks", snapshot => snapshot.SocketsChangeCount)
        }).Tabulate(labels.OrderBy(pair => pair.Value).Select(pair => pair.Key), false));

        // This is updated even when no difference rows were shown, so the next call compares
        // against this call's counters.
        lastSnapshot = current;
      }
    }

    #endregion
  }
}
