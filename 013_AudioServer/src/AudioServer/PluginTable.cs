/*
 * Defines an abstract base that owns five monitoring functions (invert left, mono state, mono
 * from, mono to, left/right reverse) and copies each one's current value into a DSP settings
 * object, together with the function classes used by it and by an EditorHelper owner. Each
 * function class is built with a default value, an assigner carrying its display legends, snapshot
 * storage in its owner's AutoSection and a grouping object. When a value must reach hardware, the
 * class's UpdateHardware override traces the value and calls one method on its owner. For
 * PluginTable owners that method locks base.cancelList, reads the function's current value and
 * writes it into AddWindow, doing nothing while AddWindow is null.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
	/// <summary>
	/// Base class for format monitoring plugins. It holds the invert, mono and left/right reverse
	/// functions and writes their values to the DSP settings.
	/// </summary>
	internal abstract class PluginTable : BitmapSettings
    {
        /// <summary>
		/// The TraceSource object for this class.
		/// </summary>
		public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("FormatMonitoring");

		/// <summary>
		/// Each field is assigned exactly once, inside the StoreFunction calls of the constructor,
		/// and each write method below reads exactly one of them.
		/// </summary>
		private readonly FormatMonitoringInvertLeftFunction nodeMapAndreasonCount;
		private readonly XmlFileCollection rootHandlerAndreasonCount;
		private readonly TreeNodeManager nextUriAndreasonCount;
		private readonly ReferenceQueue dataSetAndreasonCount;
		private readonly FormatMonitoringLeftRightReverseFunction cancelCollectionAndreasonCount;

		/// <summary>
		/// Constructor: Initialise this object.
		/// </summary>
		/// <param name="nameToken">Object's Regularity.</param>
		/// <param name="reasonCount">Object's Instance Number.</param>
		/// <param name="syncObjectLength">AutoSection this plugin resides within.</param>
		/// <param name="activeKeywords">Terminal-relative prefix for function names.</param>
		/// <param name="activeNames">LED colour passed to the base settings.</param>
		protected PluginTable(AssignerRegularity nameToken, Int32 reasonCount, AutoSection syncObjectLength, String activeKeywords, LedColourType activeNames)
			: base(nameToken, reasonCount, syncObjectLength, activeNames, false, false)
		{
			#region Construct the Functions and retain references to them for speed.

			// The assignment inside the argument both keeps the field and registers that same
			// instance. Only the invert function gets LedColourType.Red; the other four use
			// StoreFunction's other overload. Each function receives this, so its UpdateHardware
			// can call back the matching write method. With the prefix "FM1", the names become
			// "FM1InvertLeft", "FM1MonoState", "FM1MonoFrom", "FM1MonoTo" and
			// "FM1LeftRightReverse".
			this.StoreFunction(this.nodeMapAndreasonCount = new FormatMonitoringInvertLeftFunction(activeKeywords + "InvertLeft", nameToken, reasonCount, 0, this), LedColourType.Red);
			this.StoreFunction(this.rootHandlerAndreasonCount = new XmlFileCollection(activeKeywords + "MonoState", nameToken, reasonCount, 0, this));
			this.StoreFunction(this.nextUriAndreasonCount = new TreeNodeManager(activeKeywords + "MonoFrom", nameToken, reasonCount, 0, this));
			this.StoreFunction(this.dataSetAndreasonCount = new ReferenceQueue(activeKeywords + "MonoTo", nameToken, reasonCount, 0, this));
			this.StoreFunction(this.cancelCollectionAndreasonCount = new FormatMonitoringLeftRightReverseFunction(activeKeywords + "LeftRightReverse", nameToken, reasonCount, 0, this));

			#endregion

			// The "In" and "Reset" functions are added by name with the same prefix, but no
			// reference to either is kept in this class, so no write method here reads them.
			this.SelectDrive(activeKeywords + "In", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
			this.AddResetFunction(activeKeywords + "Reset");

			#region Create a set of EnumToSwitch helpers

			// Each helper names the enum function it targets (prefix + "MonoFrom" or prefix +
			// "MonoTo") and its own switch name with synonyms. The "Cycle" helpers pass no enum
			// value, while the others pass Left, Right or LeftAndRight. With the prefix "FM1",
			// "FM1MonoFromLeft" targets "FM1MonoFrom" with Left. The instances are not stored by
			// this constructor.
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoFrom",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoFromCycle",
				new String[] { "From" });
			// Same target as above, with the value Left and the synonym "L".
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoFrom",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoFromLeft",
				new String[] { "L" },	// synonyms
				StereoMonitoringLegChoice.Left);
			// Same target, with the value Right and the synonym "R".
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoFrom",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoFromRight",
				new String[] { "R"},	// synonyms
				StereoMonitoringLegChoice.Right);
			// Same target, with the value LeftAndRight, which matches the default value of the
			// MonoFrom function.
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoFrom",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoFromLeftAndRight",
				new String[] { "L+R"},	// synonyms
				StereoMonitoringLegChoice.LeftAndRight);

			// The same four-helper pattern is repeated for the MonoTo function. The switch
			// synonyms are the same as those for MonoFrom; only the target and switch names
			// differ.
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoTo",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoToCycle",
				new String[] { "To" });
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoTo",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoToLeft",
				new String[] { "L"},	// synonyms
				StereoMonitoringLegChoice.Left);
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoTo",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoToRight",
				new String[] { "R"},	// synonyms
				StereoMonitoringLegChoice.Right);
			new EnumToSwitch<StereoMonitoringLegChoice>(
				activeKeywords + "MonoTo",
				nameToken, reasonCount, 0,
				activeKeywords + "MonoToLeftAndRight",
				new String[] { "L+R"},	// synonyms
				StereoMonitoringLegChoice.LeftAndRight);

			#endregion

		}

		/// <summary>
		/// Property for settings to use as dsp-settable-subset of this Object's internal settings.
		/// </summary>
		public FormatMonitoringProcess AddWindow { get { return base.messageList as FormatMonitoringProcess; } set { base.messageList = value; } }

		private void EditToolbar() { }

		/// <summary>
		/// Writes the current Invert Left state to the DSP settings.
		/// </summary>
		public void ExitAddin()
		{
			// Reading the function value and writing the DSP property happen under
			// base.cancelList, so they are serialised with any other code that locks the same
			// object.
			lock (base.cancelList)
			{
				// AddWindow uses an as-cast, so it is null both when no settings object is set and
				// when messageList holds another type. In that case nothing is written or traced,
				// and the value stays only in the function until a later call finds a settings
				// object.
				if (this.AddWindow != null)
				{
					Boolean value = this.nodeMapAndreasonCount.CurrentBoolValue.BoolValue;
					this.AddWindow.InvertLeft = value;

					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateInvertLeft() called for \"{0} {1}\". Written DSP value InvertLeft={2}", base.Regularity, base.Regular, value);
				}
			}
		}

		/// <summary>
		/// Copies the mono-state switch into AddWindow.MonoState. XmlFileCollection.UpdateHardware
		/// calls this method. The locking and null handling are the same as in ExitAddin.
		/// </summary>
		public void QuoteFunction()
		{
			lock (base.cancelList)
			{
				if (this.AddWindow != null)
				{
					Boolean value = this.rootHandlerAndreasonCount.CurrentBoolValue.BoolValue;
					this.AddWindow.MonoState = value;

					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoState() called for \"{0} {1}\". Written DSP value MonoState={2}", base.Regularity, base.Regular, value);
				}
			}
		}

		/// <summary>
		/// Copies the MonoFrom enum into AddWindow.MonoFrom. TreeNodeManager.UpdateHardware calls
		/// this method. The function's default is LeftAndRight, so that is the value written until
		/// the function changes.
		/// </summary>
		public void CopyOptions()
		{
			lock (base.cancelList)
			{
				if (this.AddWindow != null)
				{
					StereoMonitoringLegChoice value = this.nextUriAndreasonCount.CurrentEnumValue.EnumValue;
					this.AddWindow.MonoFrom = value;

					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoFrom() called for \"{0} {1}\". Written DSP value MonoFrom={2}", base.Regularity, base.Regular, value);
				}
			}
		}

		/// <summary>
		/// Copies the MonoTo enum into AddWindow.MonoTo. ReferenceQueue.UpdateHardware calls this
		/// method. The pattern is the same as in CopyOptions.
		/// </summary>
		public void NavigateEditor()
		{
			lock (base.cancelList)
			{
				if (this.AddWindow != null)
				{
					StereoMonitoringLegChoice value = this.dataSetAndreasonCount.CurrentEnumValue.EnumValue;
					this.AddWindow.MonoTo = value;

					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateMonoTo() called for \"{0} {1}\". Written DSP value MonoTo={2}", base.Regularity, base.Regular, value);
				}
			}
		}

		/// <summary>
		/// Copies the left/right reverse switch into AddWindow.LeftRightReverse. The locking and
		/// null handling are the same as in ExitAddin.
		/// </summary>
		public void SaveDirectory()
		{
			lock (base.cancelList)
			{
				if (this.AddWindow != null)
				{
					Boolean value = this.cancelCollectionAndreasonCount.CurrentBoolValue.BoolValue;
					this.AddWindow.LeftRightReverse = value;

					sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "UpdateLeftRightReverse() called for \"{0} {1}\". Written DSP value LeftRightReverse={2}", base.Regularity, base.Regular, value);
				}
			}
		}
	}

	/// <summary>
	/// This is a real-valued knob function owned by an EditorHelper. Its legends run from "Freq" to
	/// "Bass Management Crossover Freq". A hardware update is passed on to the owner's ViewSymbol
	/// method.
	/// </summary>
	internal class ActivityStack: RealGenericFunction
	{
		private readonly EditorHelper valuesToken;

		private static readonly String[] nextUri = new String[] { "Freq", "Xover Freq", "Bass Management Crossover Freq" };
		/// <summary>
		/// The default value is 80.0. The base also receives 40 and 120 next to it, and the default
		/// lies between them.
		/// </summary>
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(80.0);

		public ActivityStack(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EditorHelper activeNames)
			: base(windowCount, 40, 120, Double.NaN, Double.NaN, false)
		{
			valuesToken = activeNames;
			// Uses the Factor variants of real snapshot storage and relative grouping, where
			// SelectionDictionary uses the Offset variants with the same kind of knob assigner.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, nextUri, this),
						 new FactorRealSnapshotStorageGenericStorage(this, valuesToken.AutoSection), new FactorRelativeMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
				  "MultiFormatMonitoringBassMgmtCrossoverFreqFunction: Update Hardware called with value {0}", base.CurrentRealValue.RealValue);

			// Tracing happens first, so the logged value is the one the owner sees when ViewSymbol
			// runs.
			valuesToken.ViewSymbol();
		}
	}

	/// <summary>
	/// This is an enum function over BassManagementFilterOrder, owned by an EditorHelper, with
	/// high-pass-order legends. It defaults to Two, and a hardware update calls the owner's
	/// EnableContext.
	/// </summary>
	internal class NetworkQueue : EnumGenericFunction<BassManagementFilterOrder>
	{
		private readonly EditorHelper valuesToken;
		/// <summary>
		/// The default is static and shared by every instance; ControlDictionary builds its own
		/// identical default of Two.
		/// </summary>
		private static readonly EnumValueEventArgs<BassManagementFilterOrder> logEnabled = EnumValueEventArgs<BassManagementFilterOrder>.GetEnumValueEventArgs(BassManagementFilterOrder.Two);
		private static readonly String[] lockHeader = new String[] { "HPO", "HP Order", "High Pass Order" };

		public NetworkQueue(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EditorHelper activeNames)
			: base(logEnabled, null, false)
		{
			valuesToken = activeNames;
			// The enum assigner takes the legends before the owning function, while the knob and
			// switch assigners take them after it.
			SetFunctions(new EnumGenericAssignerFunction<BassManagementFilterOrder>(nameToken, reasonCount, syncObjectLength, activeKeywords, lockHeader, this, DisplayAs.DisplayAsEnum),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
				  "MultiFormatMonitoringBassMgmtHighPassOrderFunction: Update Hardware called with value {0}", base.CurrentEnumValue);

			valuesToken.EnableContext();
		}

	}

	/// <summary>
	/// This is a boolean switch owned by an EditorHelper, with legends "LF" and "LF to SUB". It
	/// defaults to false, and a hardware update calls the owner's ViewMenuItem.
	/// </summary>
	internal class ProcessQueue : BoolGenericFunction
	{
		private readonly EditorHelper valuesToken;
		private static readonly String[] nextUri = new String[] { "LF", "LF to SUB" };
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		public ProcessQueue(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EditorHelper activeNames)
			: base(windowCount, false)
		{
			valuesToken = activeNames;
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
				  "MultiFormatMonitoringBassMgmtInFunction: Update Hardware called with value {0}", base.CurrentBoolValue);

			valuesToken.ViewMenuItem();
		}
	}

	/// <summary>
	/// This is a real-valued knob shown as a gain, with level legends. It defaults to 0.0, with -10
	/// and 10 passed as the bounds beside it. A hardware update calls the owner's AllocateForm.
	/// </summary>
	internal class SelectionDictionary : RealGenericFunction
	{
		private readonly EditorHelper valuesToken;
		private static readonly String[] nextUri = new String[] { "Lvl", "Level", "Bass Management Level" };
		private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);

		public SelectionDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EditorHelper activeNames)
			: base(windowCount, -10, 10, Double.NaN, Double.NaN, false)
		{
			valuesToken = activeNames;
			// DisplayAs.DisplayAsGain is used here, where ActivityStack uses DisplayAsReal for the
			// same kind of knob assigner.
			SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsGain, nextUri, this),
						 new OffsetRealSnapshotStorageGenericStorage(this, valuesToken.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
				  "MultiFormatMonitoringBassMgmtLevelFunction: Update Hardware called with value {0}", base.CurrentRealValue.RealValue);

			valuesToken.AllocateForm();
		}
	}
	
	/// <summary>
	/// This mirrors NetworkQueue but carries low-pass-order legends and calls the owner's
	/// SelectAspect. Both default to BassManagementFilterOrder.Two.
	/// </summary>
	internal class ControlDictionary : EnumGenericFunction<BassManagementFilterOrder>
	{
		private readonly EditorHelper valuesToken;
		private static readonly EnumValueEventArgs<BassManagementFilterOrder> logEnabled = EnumValueEventArgs<BassManagementFilterOrder>.GetEnumValueEventArgs(BassManagementFilterOrder.Two);
		private static readonly String[] lockHeader = new String[] { "LPO", "LP Order", "Low Pass Order" };

		public ControlDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EditorHelper activeNames)
			: base(logEnabled, null, false)
		{
			valuesToken = activeNames;
			SetFunctions(new EnumGenericAssignerFunction<BassManagementFilterOrder>(nameToken, reasonCount, syncObjectLength, activeKeywords, lockHeader, this, DisplayAs.DisplayAsEnum),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
				  "MultiFormatMonitoringBassMgmtLowPassOrderFunction: Update Hardware called with value {0}", base.CurrentEnumValue);

			valuesToken.SelectAspect();
		}

	}

	/// <summary>
	/// This is the mono-state switch created by PluginTable under the name prefix + "MonoState". It
	/// defaults to false, and its hardware update runs PluginTable.QuoteFunction.
	/// </summary>
	internal class XmlFileCollection: BoolGenericFunction
	{
		private readonly PluginTable valuesToken;
		private static readonly String[] nextUri = new String[] { "Mono" };
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		public XmlFileCollection(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, PluginTable activeNames)
			: base(windowCount, false)
		{
			valuesToken = activeNames;
			// The storage reads valuesToken.AutoSection, so the owner passed in must already be
			// usable when this function is constructed.
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			PluginTable.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
				  "FormatMonitoringMonoStateFunction: Update Hardware called with value {0}", base.CurrentBoolValue);

			// Routes the value through the owner's write method, which takes the owner's lock and
			// skips the write if AddWindow is null.
			valuesToken.QuoteFunction();
		}

	}

	/// <summary>
	/// This is the MonoFrom enum function created by PluginTable. It defaults to LeftAndRight, and
	/// the EnumToSwitch helpers built by PluginTable target it by the name prefix + "MonoFrom".
	/// </summary>
	internal class TreeNodeManager : EnumGenericFunction<StereoMonitoringLegChoice>
	{
		private readonly PluginTable valuesToken;
		private static readonly String[] nextUri = new String[] { "From", "Mono From" };
		private static readonly EnumValueEventArgs<StereoMonitoringLegChoice> userDataInitialized = EnumValueEventArgs<StereoMonitoringLegChoice>.GetEnumValueEventArgs(StereoMonitoringLegChoice.LeftAndRight);

		public TreeNodeManager(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, PluginTable activeNames)
			: base(userDataInitialized, null, false)
		{
			valuesToken = activeNames;
			SetFunctions(new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			PluginTable.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
				  "FormatMonitoringMonoFromFunction: Update Hardware called with value {0}", base.CurrentEnumValue);
			// Runs PluginTable.CopyOptions, which reads CurrentEnumValue again under the lock
			// rather than reusing the value traced above.
			valuesToken.CopyOptions();
		}
	}

	/// <summary>
	/// This is the MonoTo counterpart of TreeNodeManager. It has "To" legends, defaults to
	/// LeftAndRight and is targeted by the prefix + "MonoTo" helpers.
	/// </summary>
	internal class ReferenceQueue : EnumGenericFunction<StereoMonitoringLegChoice>
	{
		private readonly PluginTable valuesToken;
		private static readonly String[] nextUri = new String[] { "To", "Mono To" };
		private static readonly EnumValueEventArgs<StereoMonitoringLegChoice> userDataInitialized = EnumValueEventArgs<StereoMonitoringLegChoice>.GetEnumValueEventArgs(StereoMonitoringLegChoice.LeftAndRight);

		public ReferenceQueue(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, PluginTable activeNames)
			: base(userDataInitialized, null, false)
		{
			valuesToken = activeNames;
			SetFunctions(new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsEnum),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			PluginTable.sessionPosition.TraceEvent(TraceEventType.Verbose, 0,
				  "FormatMonitoringMonoToFunction: Update Hardware called with value {0}", base.CurrentEnumValue);

			// Runs PluginTable.NavigateEditor, which writes AddWindow.MonoTo.
			valuesToken.NavigateEditor();
		}
	}

	/// <summary>
	/// This is a boolean fold-down switch owned by an EditorHelper. It defaults to false, and a
	/// hardware update calls the owner's HideTemplate.
	/// </summary>
	internal class TreeNodeDictionary : BoolGenericFunction
	{
		private readonly EditorHelper valuesToken;
		private static readonly String[] nextUri = new String[] { "Fold", "LR Folddown" };
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;

		public TreeNodeDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, EditorHelper activeNames)
			: base(windowCount, false)
		{
			valuesToken = activeNames;
			// Uses the same plain snapshot storage and link grouping as the other switch and enum
			// functions, not the Factor or Offset variants used by the real knobs.
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
						 new SnapshotStorageGenericStorage(this, valuesToken.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}

		private void DeployAssistant() { }

		protected override void UpdateHardware()
		{
			EditorHelper.nameToken.TraceEvent(TraceEventType.Verbose, 0,
				  "MultiFormatMonitoringFolddownInFunction: Update Hardware called with value {0}", base.CurrentBoolValue);

			valuesToken.HideTemplate();
		}
	}
	}
