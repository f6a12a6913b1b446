/*
 * For one master regularity, creates a PathFormatter for each regular from 1 to the regularity's
 * Max, each wrapped in a GroupStack, and all sharing one ReferenceDictionary of slave paths sized
 * from the slave regularity. If no slave regularity is registered, the constructor logs an error
 * and returns with both lists empty and slavePaths null. When a parent command level is given, it
 * adds a level named after the regularity. Each command there reads a regular from the singleton
 * Interp and acts on the matching formatter, and most check for a null formatter first.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace AudioServer
{
	internal class ServerSite
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("FormattedPathManager");

		/// <summary>
		/// Stays null when the constructor stops early for lack of a slave regularity.
		/// </summary>
		private readonly ReferenceDictionary slavePaths;

		private readonly List<PathFormatter> formatters = new List<PathFormatter>();

		private readonly List<GroupStack> groupStacks = new List<GroupStack>();

		public ServerSite(AssignerRegularity regularity, PageToken pageToken, ControlEditor primaryEditor = null, ControlEditor secondaryEditor = null, CmdLevel parentLevel = null)
		{
			AssignerRegularity slaveRegularity = AssignerRegularityHelper.GetSlaveRegularity(regularity);
			int maxRegular = AssignerRegularityHelper.Max(regularity);
			int slots = AssignerRegularityHelper.Max(slaveRegularity);
			// A slave regularity equal to the enum's default value counts as none registered.
			if (slaveRegularity == default(AssignerRegularity))
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Can't create formats of regularity {0} as no slave regularity registered", regularity);
				return;
			}
			// Capacity is the slave regularity's Max plus one; for example, a Max of 48 gives 49.
			this.slavePaths = new ReferenceDictionary(slaveRegularity, slots + 1, primaryEditor, secondaryEditor, pageToken);
			// The null placeholder makes list index equal to regular number; with a maxRegular of
			// 4, the loop fills indices 1..4 and Count becomes 5.
			this.formatters.Add(null);
			for (int i = 1; i <= maxRegular; i++)
			{
				PathFormatter item = new PathFormatter(regularity, i, this.slavePaths, pageToken);
				Singleton<MenuItemType>.Instance.Add(item);
				this.formatters.Add(item);
				// groupStacks has no placeholder, so the stack for regular i sits at index i - 1.
				this.groupStacks.Add(new GroupStack(item));
			}
			if (parentLevel == null)
			{
				return;
			}
			CmdLevel cmdLevel = new CmdLevel(regularity.ToString(), regularity.ToString() + " Path diagnostics");
			cmdLevel.AddCmd(new Cmd("SHOW", "<regular> Displays info for specified path, or for all formatted paths", ShowPaths));
			cmdLevel.AddCmd(new Cmd("FORMAT", "<regular> <format> Sets format (0 based) of specified path", SetFormat));
			cmdLevel.AddCmd(new Cmd("CLEARFormat", "<regular> Removes current format from specified path", ClearFormat));
			cmdLevel.AddCmd(new Cmd("ALLOCdsp", "<regular> Allocates DSP to the specified Path", AllocateDsp));
			cmdLevel.AddCmd(new Cmd("DEALLOCdsp", "<regular> Deallocates DSP from the specified Path", DeallocateDsp));
			cmdLevel.AddCmd(new Cmd("SHOWuse", "Shows how many slave paths are currently InUse", ShowInUseCount));
			cmdLevel.AddCmd(new Cmd("SHOWdsp", "Shows how many slave paths currently have DSP allocated", ShowDspCount));
			cmdLevel.AddCmd(new Cmd("CLEARAutomation", "<regular> Clears snapshot/scene automation data for the specified path", ClearAutomation));
			parentLevel.AddCmd(cmdLevel);
		}

		public ReferenceDictionary DisposeGroup()
		{
			return slavePaths;
		}

		public void QuoteActivity(bool enabled, int? id = null)
		{
			foreach (GroupStack item in groupStacks)
			{
				// A null id applies the setting to every group stack; otherwise only stacks whose
				// BatchBuildEmulator.IncreaseServer equals id are changed.
				if (!id.HasValue || item.BatchBuildEmulator.IncreaseServer == id.Value)
				{
					item.CopyCondition(enabled);
				}
			}
		}

		public PathFormatter DisposeStream(int regular)
		{
			// A regular at or past Count gives null, as does regular 0, because of the
			// placeholder.
			if (regular >= formatters.Count)
			{
				return null;
			}
			return formatters[regular];
		}

		private void ShowPath(int regular)
		{
			if (regular < 0 || regular >= formatters.Count)
			{
				Console.WriteLine("Regular " + regular + " not valid");
			}
			else if (formatters[regular] == null)
			{
				Console.WriteLine("Regular " + regular + " not created");
			}
			else
			{
				Console.WriteLine("Regular " + regular + ": " + formatters[regular]);
				Console.WriteLine(formatters[regular].IncreaseDialog());
			}
		}

		private void ShowPaths()
		{
			// With no argument, lists only formatted paths; the null placeholder and paths without
			// a format are skipped.
			if (Singleton<Interp>.Instance.EndOfLine())
			{
				for (int i = 0; i < formatters.Count; i++)
				{
					if (formatters[i] != null && formatters[i].SearchDatabase() != null)
					{
						ShowPath(i);
					}
				}
			}
			else
			{
				Singleton<Interp>.Instance.GetInt(out var regular);
				ShowPath(regular);
			}
		}

		private void SetFormat()
		{
			Singleton<Interp>.Instance.GetInt(out var regular);
			Singleton<Interp>.Instance.GetInt(out var formatIndex);
			if (formatters[regular] == null)
			{
				Console.WriteLine("Regular " + regular + " not created");
			}
			else if (formatIndex >= 0 && formatIndex < Format.GetAllFormats().Count)
			{
				// formatIndex is a 0-based position in Format.GetAllFormats(); CopyAssembly
				// returning false only prints a message.
				Format format = Format.GetAllFormats()[formatIndex];
				if (!formatters[regular].CopyAssembly(format))
				{
					Console.WriteLine("Failed to set regular {0}'s format to {1}", regular, format);
				}
			}
			else
			{
				// An out-of-range index does not leave the path as it was; after the message, the
				// current format is cleared.
				Console.WriteLine("format {0} invalid.  Valid range is 0..{1}", formatIndex, Format.GetAllFormats().Count - 1);
				Console.WriteLine("Clearing format!");
				formatters[regular].CopyAssembly(null);
			}
		}

		private void ClearFormat()
		{
			Singleton<Interp>.Instance.GetInt(out var regular);
			if (formatters[regular] == null)
			{
				Console.WriteLine("Regular " + regular + " not created");
			}
			else
			{
				formatters[regular].CopyAssembly(null);
			}
		}

		private void AllocateDsp()
		{
			Singleton<Interp>.Instance.GetInt(out var regular);
			PathFormatter pathFormatter = formatters[regular];
			if (pathFormatter == null)
			{
				Console.WriteLine("Regular " + regular + " hasn't been created.");
			}
			else if (pathFormatter.SearchDatabase() == null)
			{
				Console.WriteLine("Can't apply DSP to regular " + regular + " as it's not formatted.");
			}
			else if (pathFormatter.LoadMenuItem)
			{
				Console.WriteLine("Regular " + regular + " already has DSP so not allocating DSP.");
			}
			else
			{
				bool succeeded = pathFormatter.SortMenu(out var reason);
				// The reason is appended only when SortMenu returned a non-empty one; otherwise
				// the message ends with " failed.".
				Console.WriteLine("Allocation of DSP to regular " + regular + (succeeded ? " succeeded." : (" failed" + (string.IsNullOrEmpty(reason) ? "." : (" because " + reason + ".")))));
			}
		}

		private void DeallocateDsp()
		{
			Singleton<Interp>.Instance.GetInt(out var regular);
			PathFormatter pathFormatter = formatters[regular];
			if (pathFormatter == null)
			{
				Console.WriteLine("Regular " + regular + " hasn't been created.");
				return;
			}
			// The missing-DSP case only prints a note; ProcessControl still runs below in both
			// cases.
			if (!pathFormatter.LoadMenuItem)
			{
				Console.WriteLine("Regular " + regular + " didn't previously have DSP allocated.");
			}
			pathFormatter.ProcessControl();
			Console.WriteLine("Deallocated DSP from regular " + regular + ".");
		}

		private void ShowInUseCount()
		{
			// Both counts come from the shared slave-path dictionary, so they cover every
			// formatter this instance created.
			Console.WriteLine("{0} Slave Paths have been set InUse.", slavePaths.DisconnectFunction());
		}

		private void ShowDspCount()
		{
			Console.WriteLine("{0} Slave Paths have had DSP allocated.", slavePaths.DetachAction());
		}

		private void ClearAutomation()
		{
			Singleton<Interp>.Instance.GetInt(out var regular);
			if (formatters[regular] == null)
			{
				Console.WriteLine("Regular " + regular + " not created");
				return;
			}
			// Clears the snapshot and scene automation data for a created path; regular 0 reaches
			// the placeholder and prints "not created".
			formatters[regular].DisableStub();
		}
	}
}
