/*
 * Keeps one 16-bit word from memory that packs two values: the low 14 bits serve the Gain and
 * AchievedGain editors, and bit 14 serves the HighSensitivity editor. The word's address comes
 * from the card's host address and the index given to the constructor. SortBitmap splits each
 * incoming word under the lineList lock and pushes the parts to the three editors. IncreaseConfig
 * writes the flag bit and RegisterEmulator writes the low bits, and each merges its part into the
 * stored word while keeping the other part.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
	internal sealed class DiskStream : SymbolToken, DriveScope, EmulatorQueue
	{
		private const ushort categoryInstance = 0x4000;
		/// <summary>
		/// Mask for the low 14 bits. Because + binds tighter than | and &amp;, the expression
		/// previousColor + 1 is 0x4000, the flag bit that CloneProject extracts and DeployStream
		/// sets.
		/// </summary>
		private const ushort previousColor = 0x3fff;

		private FileType parentLine;
		private readonly ushort userDataID;
		private readonly bool idCollection;
		/// <summary>
		/// Lock that guards reads and splitting of the stored word; ResolveMenu hands it out so
		/// callers can hold the same lock.
		/// </summary>
		private readonly object lineList = new object();
		private ushort pathInitialized;
		private readonly TreeNodeHelper uriInstance;
		private readonly MethodStack namesCache;
		private readonly TeltanexStack keywordsID;

		internal DiskStream(FileType currentSize, ushort activeFont)
			:
				base(currentSize.RemoveWindow, BuildDrive(currentSize, activeFont))
		{
			parentLine = currentSize;
			userDataID = activeFont;
			uriInstance = new TreeNodeHelper(this);
			namesCache = new MethodStack(this);
			keywordsID = new DriveStream(this, IconDesigner.AchievedGain.ToString());
			// Set only after the three editors exist; until then IncreaseConfig and
			// RegisterEmulator return true without touching the stored word.
			idCollection = true;
			ushort addressCache;
			namesCache.RegisterMethod(namesCache.FormattedValue, out addressCache);
			ushort queryID;
			uriInstance.RegisterMethod(uriInstance.FormattedValue, out queryID);
			// The starting word joins the Gain editor's raw value with the HighSensitivity
			// editor's raw value, which acts as the flag: any nonzero value there sets bit 14.
			pathInitialized = DeployStream(addressCache, queryID);
			DeployQueue();
		}

		public override ServerEditor[] OpenConfig
		{
			get
			{
				return new ServerEditor[]
				{ namesCache, keywordsID, uriInstance };
			}
		}

		public override ushort ChangeNetwork
		{
			get
			{
				var lockTaken = false;
				ushort result;

				object hashToNetwork = lineList;
				try
				{
					Monitor.Enter(hashToNetwork = lineList, ref lockTaken);
					result = pathInitialized;
				}
				finally
				{
					if (lockTaken)
						Monitor.Exit(hashToNetwork);
				}
				return result;
			}
		}

		public object ResolveMenu { get { return lineList; } }

		public PRIRORA.RalneRen.SettingsViewer.IRealValueSetting EnableEmulator
		{
			get
			{
				FileType templatePage = parentLine;
				return templatePage == null ? (PRIRORA.RalneRen.SettingsViewer.IRealValueSetting) null : templatePage.RemoveWindow.EnableEmulator;
			}
		}

		public MethodType ListSolution { get { return namesCache; } }

		public TeltanexStack DetachToolbar { get { return keywordsID; } }

		public Dictionary<IconDesigner, ServerEditor> EditCondition
		{
			get
			{
				return new Dictionary<IconDesigner, ServerEditor>
				{ { IconDesigner.Gain, namesCache }, { IconDesigner.AchievedGain, keywordsID }, { IconDesigner.HighSensitivity, uriInstance } };
			}
		}

		private static ushort DeployStream(ushort queryID, ushort activeFont)
		{
			// Example: DeployStream(0x0123, 0x4000) gives 0x4123, and DeployStream(0x0123, 0)
			// gives 0x0123; the first argument is used unmasked.
			return activeFont == 0 ? queryID : (ushort) (queryID | previousColor + 1);
		}

		private static ushort CloneProject(ushort queryID)
		{
			return (ushort) (queryID & previousColor + 1);
		}

		private static ushort ProcessDialog(ushort queryID)
		{
			return (ushort) (queryID & previousColor);
		}

		private static uint BuildDrive(FileType queryID, ushort activeFont)
		{
			// The sum is the host address plus two plus the index, computed in 64 bits and
			// truncated to 32; for example, 0x100 with index 3 gives 0x105.
			return (uint) ((ulong) (uint) (queryID.AddressInHostMemory + 2) + activeFont);
		}

		public bool IncreaseConfig(ushort queryID)
		{
			if (!idCollection)
				return true;
			if (!JoinVector)
				return false;
			// Keeps the stored low 14 bits and sets or clears bit 14 depending on whether the
			// argument is nonzero.
			pathInitialized = DeployStream(ProcessDialog(pathInitialized), queryID);
			return CleanTemplate();
		}

		public bool ExitTeltanex(out ushort queryID)
		{
			queryID = 0;
			ushort rawWord;
			if (!ReduceNetwork(out rawWord))
				return false;
			queryID = CloneProject(rawWord);
			return true;
		}

		private bool IncreaseView(ushort queryID)
		{
			if (!uriInstance.BuildMenuItem(queryID))
				return false;
			pathInitialized = DeployStream(ProcessDialog(pathInitialized), queryID);
			return true;
		}

		bool DriveScope.RegisterEmulator(ushort queryID)
		{
			if (!idCollection)
				return true;
			if (!JoinVector)
				return false;
			// Replaces the low bits with the argument and keeps the current bit 14.
			pathInitialized = DeployStream(queryID, CloneProject(pathInitialized));
			return CleanTemplate();
		}

		bool DriveScope.TestConfig(out ushort queryID)
		{
			queryID = 0;
			ushort methodPath;
			if (!ReduceNetwork(out methodPath))
				return false;
			queryID = ProcessDialog(methodPath);
			return true;
		}

		private bool UpdateAssembly(ushort queryID)
		{
			if (!namesCache.BuildMenuItem(queryID))
				return false;
			pathInitialized = DeployStream(queryID, CloneProject(pathInitialized));
			return true;
		}

		protected override void SortBitmap(ushort queryID)
		{
			Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, queryID);
			var sensitivityBit = CloneProject(queryID);
			var gainValue = ProcessDialog(queryID);
			var lockTaken = false;
			object hashToNetwork = lineList;
			try
			{
				Monitor.Enter(hashToNetwork = lineList, ref lockTaken);
				// All three editors are fed even if one fails, for example 0x4123 splits into flag
				// 0x4000 and value 0x0123. A failed HighSensitivity or Gain update leaves that
				// part of the stored word unchanged and calls CleanTemplate, while the
				// AchievedGain result is ignored.
				var failed = !IncreaseView(sensitivityBit);
				DetachToolbar.BuildMenuItem(gainValue);
				if (!UpdateAssembly(gainValue))
					failed = true;
				if (failed)
					CleanTemplate();
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(hashToNetwork);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Cleared after the base dispose, so EnableEmulator returns null from then on.
			parentLine = (FileType) null;
		}

		public override string ToString()
		{
			return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", parentLine, userDataID, AttachProcess, pathInitialized);
		}
	}
}
