/*
 * Keeps the current path label for each regularity and regular, and announces changes.
 * MonitorRegularities creates, once per regularity, a control for each regular and assigns it to
 * that path's PathLabel function. Each control's DisplayChanged goes to SortVector, which stores
 * the new label and raises PathLabelChanged. GetPathLabel reads the stored labels, and a shared
 * lock guards the array.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.DisplayUtils;

public static class PathLabelsMonitor
{
	private static readonly SeverityTraceSource TraceSource = new(nameof(PathLabelsMonitor), SourceLevels.Warning);
	/// <summary>
	/// Indexed by each regularity's integer value, so that value must stay below the count of enum
	/// members.
	/// </summary>
	private static readonly string[][] NamesForRegularities = new string[Enum.GetValues(typeof(AssignerRegularity)).Length][];

	private static readonly object Locker = new();

	public static void MonitorRegularities(IEnumerable<AssignerRegularity> pathRegularities)
	{
		lock (Locker)
		{
			foreach (AssignerRegularity pathRegularity in pathRegularities)
			{
				bool initializeEntry = false;

				int ix = (int) pathRegularity;

				if (NamesForRegularities[ix] == null)
				{
					// Note that this array will contain multiple nulls if pathRegularities is sparse
					NamesForRegularities[ix] = new string[pathRegularity.Max() + 1];
					initializeEntry = true;
				}

				// Controls are created only when a regularity is first seen, so repeated calls do
				// not assign duplicate controls.
				if (initializeEntry)
				{
					foreach (int regular in pathRegularity.AllRegulars())
					{
						var pathLabelControl = new EventAssignerControl("PathLabelMonitorControl", pathRegularity, regular, 0);
						pathLabelControl.DisplayChanged += SortVector;
						var functionId = new NetworkFunctionId("PathLabel", pathRegularity, regular, 0, AssignerFunctionLocation.Here);
						Assigner.TheAssigner.AssignById(pathLabelControl, functionId);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns null when the regularity was never monitored, when no label has arrived yet, or when
	/// the regular is out of range; an out-of-range regular also asserts in debug builds and logs
	/// an error.
	/// </summary>
	public static string GetPathLabel(AssignerRegularity regularity, int regular)
	{
		lock (Locker)
		{
			int ix = (int) regularity;

			if (NamesForRegularities[ix] != null)
			{
				if (regular < 0 || regular >= NamesForRegularities[ix].Length)
				{
					Debug.Assert(false);
					TraceSource.TraceEvent(TraceEventType.Error, "GetPathLabel given invalid regular {0} for regularity {1}.", regular, regularity);
					return null;
				}

				return NamesForRegularities[ix][regular];
			}
		}

		return null;
	}

	private static void SortVector(object sender, ValueEventArgs e)
	{
		// Takes the label from name args first, then from text args; for any other args type the
		// stored label becomes null.
		DisposeGroup(((AssignableControl)sender).Regularity, 
			((AssignableControl)sender).Regular, 
			(e as NameDisplayValueEventArgs)?.LongName ?? (e as TextValueEventArgs)?.TxtValue);
	}

	/// <summary>
	/// Stores the label under the lock, then raises PathLabelChanged outside it.
	/// </summary>
	private static void DisposeGroup(AssignerRegularity regularity, int ix, string pathLabel)
	{
		lock (Locker)
		{
			NamesForRegularities[(int) regularity][ix] = pathLabel;
		}

		QuoteActivity(new PathSpecifierEventArgs(regularity, ix));
	}

	public static event EventHandler<PathSpecifierEventArgs> PathLabelChanged;

	private static void QuoteActivity(PathSpecifierEventArgs e)
	{
		PathLabelChanged?.Invoke(null, e);
	}
}
