/*
 * Keeps the state of one channel tile in step with its assigner controls and draws the tile's
 * value text and legends. The constructor creates one EventAssignerControl per channel setting,
 * hooks its display and prepare events, and registers each control and then the tile itself
 * through urlList.SortWindow. Display handlers store the new text or state in a field and then
 * call SelectDeployment or OrderAssistant, which subclasses implement to redraw. Prepare handlers
 * first clear the cached text and redraw at once only when the output is not WellFilled. The
 * nested SelectionResolverStubLoader reads the owner's layout fields and draws the fader position
 * on the same bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.AssignerControlComplex;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace USBTiles {
	////////////////////////////////////////////////////////////////////////
	/// <summary>Base tile control that follows the path name, path type, number and format,
	/// show mode, solo bus feeds, DSP deallocation and flip-to-fader state of a channel,
	/// and draws the value and legends of the channel on the tile bitmap.
	/// </summary>  
	////////////////////////////////////////////////////////////////////////
	public abstract class ConditionSerializerStubLoader : SymbolServiceStubLoader {
		#region Static fields (index through-->)
		#region Protected, Instance Fields XML_Documented
		protected const PathContextStubLoader.TextFileStubLoader logEnabled = PathContextStubLoader.TextFileStubLoader.parentVersion;

		protected readonly int lockPosition;
		protected readonly int containerLength;
		protected readonly int categoryList;
		protected readonly int parentSession;
		protected readonly int optionsToken;
		protected readonly int firstPath;
		protected readonly int currentLine;
		protected readonly int optionsMap;
		protected readonly int nodeID;
		protected readonly int cancelHandle;
		protected readonly int nameHandle;
		protected readonly int currentMessage;
		protected readonly int previousNode;
		protected readonly int timerCount;
		protected readonly int lineInitialized;
		protected readonly int activeSession;
		protected readonly int lockCache;
		protected readonly int syncObject;
		protected readonly int versionCollection;

		/// <summary>
		/// Channel name text; set from the path name display event and cleared when a path name
		/// prepare arrives.
		/// </summary>
		protected string firstData;
		protected string previousData;
		protected string dataHeader;
		/// <summary>
		/// Path number text; together with previousData, dataHeader and activeFont it is emptied on
		/// prepare and refilled on display.
		/// </summary>
		protected string reasonMap;
		/// <summary>
		/// Show mode from the ShowMode control; only display events change it.
		/// </summary>
		protected PathLabelLcd valuesMap;
		/// <summary>
		/// True only while the DSP deallocated LED flickers; a steady LED, or a prepare that is not
		/// WellFilled, leaves it false.
		/// </summary>
		protected bool outputMap;
		/// <summary>
		/// Validity the drawing uses; it stays frozen while pathCount is true and is restored from
		/// optionsLength when flip-to-fader ends.
		/// </summary>
		protected OutputValidity firstUrl;
		/// <summary>
		/// Latest validity received by Prepare, kept even while firstUrl is frozen.
		/// </summary>
		protected OutputValidity optionsLength;
		protected string uriList;
		/// <summary>
		/// True while flip-to-fader is active, meaning the FlipToFader LED flickers.
		/// </summary>
		protected bool pathCount;
		/// <summary>
		/// One legend per solo bus, index 0 for bus 1 and index 1 for bus 2; an empty string means
		/// no legend.
		/// </summary>
		protected readonly string[] activeFont = new string[2];
		#endregion Protected, Instance Fields XML_Documented

		#region private Fields
		/// <summary>
		/// Kept as a field, unlike the other controls, so channel name option changes can refresh
		/// it.
		/// </summary>
		private readonly EventAssignerControl pathNameControl;
		private SelectionResolverStubLoader resolver;
		/// <summary>
		/// True while the QueryFaders LED is not off.
		/// </summary>
		protected bool timerDisposed;
		#endregion private Fields
		#endregion Static fields (index through-->)

		#region Abstract methods
		protected abstract void OrderAssistant();
		protected abstract void SelectDeployment();
		#endregion Abstract methods

		#region Constructors (1)
		/// <summary>
		/// Creates the tile and registers the assigner controls that follow the channel's path settings.
		/// </summary>
		protected ConditionSerializerStubLoader(ComponentTableStubLoader urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID, int categoryID, AddinTokenStubLoader keywordsCount)
			: base(cancelInitialized, parentVersion, childUrl, userDataID, keywordsCount) {

			ObserveRecentlyMovedState = false;
			// Every layout value is read from keywordsCount.Bitmap, so keywordsCount must already
			// carry a bitmap when the tile is built.
			this.containerLength = keywordsCount.Bitmap.ProcessNetwork - 1;
			this.categoryList = keywordsCount.Bitmap.containerCollection;
			this.parentSession = keywordsCount.Bitmap.HideMethod;
			this.optionsToken = 0;
			this.firstPath = keywordsCount.Bitmap.CheckMenuItem;
			this.currentLine = keywordsCount.Bitmap.QuoteDisk + 2;
			this.optionsMap = keywordsCount.Bitmap.CheckMenuItem;
			this.nodeID = keywordsCount.Bitmap.ProcessNetwork - 2;
			this.nameHandle = keywordsCount.Bitmap.QuoteDisk + 2;
			this.currentMessage = keywordsCount.Bitmap.containerCollection;
			this.previousNode = keywordsCount.Bitmap.CheckMenuItem;
			this.timerCount = keywordsCount.Bitmap.ProcessNetwork - 2;
			// versionCollection is 6 on the live family and 10 on the broadcast family, and it
			// keeps its default of 0 on any other family.
			if (Options.Options.IsLiveFamily) {
				this.versionCollection = 6;
			}
			else if (Options.Options.IsBroadcastFamily) {
				this.versionCollection = 10;
			}


			this.activeSession = 0;
			this.lockCache = keywordsCount.Bitmap.containerCollection;
			this.syncObject = keywordsCount.Bitmap.CheckMenuItem;

			this.pathNameControl = new EventAssignerControl(cancelInitialized + ".PathName", parentVersion, childUrl, userDataID);
			this.pathNameControl.DisplayChanged += OnPathNameDisplayChanged;
			this.pathNameControl.PrepareChanged += OnPathNamePrepareChanged;
			urlList.SortWindow(this.pathNameControl);

			var control = new EventAssignerControl(cancelInitialized + ".PathType", parentVersion, childUrl, userDataID);
			control.PrepareChanged += OnPathTypePrepareChanged;
			control.DisplayChanged += OnPathTypeDisplayChanged;
			urlList.SortWindow(control);

			control = new EventAssignerControl(cancelInitialized + ".PathNumber", parentVersion, childUrl, userDataID);
			control.PrepareChanged += OnPathNumberPrepareChanged;
			control.DisplayChanged += OnPathNumberDisplayChanged;
			urlList.SortWindow(control);

			control = new EventAssignerControl(cancelInitialized + ".PathFormat", parentVersion, childUrl, userDataID);
			control.DisplayChanged += OnPathFormatDisplayChanged;
			control.PrepareChanged += OnPathFormatPrepareChanged;
			urlList.SortWindow(control);

			control = new EventAssignerControl(cancelInitialized + ".ShowMode", parentVersion, childUrl, userDataID);
			control.DisplayChanged += OnShowModeDisplayChanged;
			urlList.SortWindow(control);

			// The solo bus controls exist only when the options report solo busses, so activeFont
			// stays empty on other consoles.
			if (Options.Options.HasSoloBussesAndChans) {
				control = new EventAssignerControl(cancelInitialized + ".SoloBus1", parentVersion, childUrl, userDataID);
				control.DisplayChanged += OnSoloBus1DisplayChanged;
				control.PrepareChanged += OnSoloBus1PrepareChanged;
				urlList.SortWindow(control);

				control = new EventAssignerControl(cancelInitialized + ".SoloBus2", parentVersion, childUrl, userDataID);
				control.DisplayChanged += OnSoloBus2DisplayChanged;
				control.PrepareChanged += OnSoloBus2PrepareChanged;
				urlList.SortWindow(control);
			}

			control = new EventAssignerControl(cancelInitialized + ".DSPDeallocated", parentVersion, childUrl, userDataID);
			control.PrepareChanged += OnDspDeallocatedPrepareChanged;
			control.DisplayChanged += OnDspDeallocatedDisplayChanged;
			urlList.SortWindow(control);

			control = new EventAssignerControl(cancelInitialized + ".FlipToFader", parentVersion, childUrl, userDataID);
			control.DisplayChanged += OnFlipToFaderDisplayChanged;
			urlList.SortWindow(control);

			// The tile is registered after all of its path controls.
			urlList.SortWindow(this);

			// QueryFaders is passed to SortWindow like the others, so its display event drives
			// timerDisposed.
			var queryFadersControl = new EventAssignerControl(cancelInitialized + ".QueryFaders", parentVersion, childUrl, userDataID);
			queryFadersControl.DisplayChanged += OnQueryFadersDisplayChanged;
			urlList.SortWindow(queryFadersControl);


			// Each channel name option in use gets a handler, so changing any of those options
			// refreshes the path name display.
			if (Options.Options.HasChannelNameOptionSetting) {
				foreach (ChannelNameOption chanNameOption in ChannelNameOptionHelper.GetOptionsInUse()) {
					((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentChannelNameOptions[chanNameOption]).ValueChanged += OnChannelNameOptionChanged;
				}
			}
		}

		/// <summary>
		/// Ignores which option changed and refreshes the whole path name control.
		/// </summary>
		private void OnChannelNameOptionChanged(object sender, EventArgs e) {
			((AssignableControl)this.pathNameControl).RefreshDisplay();
		}
		#endregion Constructors (1)

		#region Methods
		/// <summary>
		/// Each call builds a new resolver for this tile, stores it in the resolver field in place
		/// of any earlier one, and returns it.
		/// </summary>
		public ConnectionConverterStubLoader CloseEmulator() {
			return resolver = new SelectionResolverStubLoader(this);
		}

		private void OnQueryFadersDisplayChanged(object sender, ValueEventArgs e) {
			LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null) {
				return;
			}

			// An LED that is on or flickering counts as active; only LedOff clears the flag.
			timerDisposed = ledValueEventArgs.LedStatus != LedStatus.LedOff;
		}

		/// <summary>
		/// True when either query faders or flip-to-fader is active; SaveProject passes it to the
		/// bitmap as a drawing flag.
		/// </summary>
		protected bool AttachForm => timerDisposed || pathCount;

		/// <summary>
		/// A null argument is ignored. optionsLength is always updated, but while flip-to-fader is
		/// active the drawn validity is left alone and no redraw happens.
		/// </summary>
		public override void Prepare(PrepareEventArgs args) {
			if (args == null) {
				return;
			}
			this.optionsLength = args.OutputValid;
			if (this.pathCount) {
				return;
			}
			this.firstUrl = this.optionsLength;
			this.SelectDeployment();
		}

		/// <summary>
		/// The path type text is cleared first. A WellFilled prepare waits for the display event to
		/// bring the new text, and any other prepare, including a null one, redraws at once with
		/// empty text.
		/// </summary>
		private void OnPathTypePrepareChanged(object sender, PrepareEventArgs e) {
			this.dataHeader = string.Empty;
			if (e != null && e.OutputValid == OutputValidity.WellFilled) {
				return;
			}
			this.SelectDeployment();
		}

		/// <summary>
		/// Same pattern as the path type prepare, applied to the path number text.
		/// </summary>
		private void OnPathNumberPrepareChanged(object sender, PrepareEventArgs e) {
			this.reasonMap = string.Empty;
			if (e != null && e.OutputValid == OutputValidity.WellFilled) {
				return;
			}
			this.SelectDeployment();
		}

		/// <summary>
		/// Same pattern, applied to the path format text.
		/// </summary>
		private void OnPathFormatPrepareChanged(object sender, PrepareEventArgs e) {
			this.previousData = string.Empty;
			if (e != null && e.OutputValid == OutputValidity.WellFilled) {
				return;
			}
			this.SelectDeployment();
		}

		/// <summary>
		/// Same pattern, but it redraws through OrderAssistant because the name belongs to that
		/// part of the tile.
		/// </summary>
		private void OnPathNamePrepareChanged(object sender, PrepareEventArgs e) {
			this.firstData = string.Empty;
			if (e != null && e.OutputValid == OutputValidity.WellFilled) {
				return;
			}
			this.OrderAssistant();
		}

		/// <summary>
		/// Same pattern, applied to the legend of solo bus 1.
		/// </summary>
		private void OnSoloBus1PrepareChanged(object sender, PrepareEventArgs e) {
			this.activeFont[0] = string.Empty;
			if (e != null && e.OutputValid == OutputValidity.WellFilled) {
				return;
			}
			this.SelectDeployment();
		}

		private void OnSoloBus2PrepareChanged(object sender, PrepareEventArgs e) {
			this.activeFont[1] = string.Empty;
			if (e != null && e.OutputValid == OutputValidity.WellFilled) {
				return;
			}
			this.SelectDeployment();
		}

		/// <summary>
		/// Unlike the other prepare handlers, a null argument does nothing here, and a WellFilled
		/// prepare leaves outputMap unchanged.
		/// </summary>
		private void OnDspDeallocatedPrepareChanged(object sender, PrepareEventArgs e) {
			if (e != null && e.OutputValid != OutputValidity.WellFilled) {
				this.outputMap = false;
				this.OrderAssistant();
			}
		}

		/// <summary>
		/// Sets firstUrl even while flip-to-fader is active, unlike Prepare. Null or empty legends
		/// give an empty legend string; otherwise a copy of the legend list goes to AddAssembly
		/// with the tile's layout values.
		/// </summary>
		protected override void IncreaseActivator(PrepareEventArgs urlList) {
			this.firstUrl = urlList.OutputValid;
			if (urlList.Legends == null || urlList.Legends.Length < 1) {
				this.uriList = string.Empty;
			}
			else {
				this.uriList = this.AddAssembly(new List<string>(urlList.Legends), this.cancelHandle, this.nameHandle, this.currentMessage, this.timerCount, PathContextStubLoader.TextFileStubLoader.parentVersion, true);
			}
			// An invalid connection also calls ListMemory on the bitmap area and pushes it with
			// CloneServer before the redraw.
			if (this.firstUrl == OutputValidity.Invalid) {
				this.propStoreMap.Bitmap.ListMemory(FormAttributeStubLoader.userDataID, this.cancelHandle, this.nameHandle, this.currentMessage, this.timerCount);
				this.propStoreMap.CloneServer();
			}
			this.SelectDeployment();
		}

		/// <summary>
		/// Draws the value text only when the connection is WellFilled and the tile has a bitmap;
		/// the text is centred horizontally and vertically, and CloneServer follows each draw.
		/// </summary>
		protected override void SaveProject(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion) {
			FormAttributeStubLoader conformalBitmap = this.propStoreMap.Bitmap;
			if (parentVersion.OutputValid != OutputValidity.WellFilled) {
				return;
			}
			if (conformalBitmap == null) {
				return;
			}
			var text = urlList.FullDisplayString(cancelInitialized, parentVersion);
			conformalBitmap.TestMethod(text, cancelHandle, nameHandle, currentMessage, timerCount, PathContextStubLoader.TextFileStubLoader.parentVersion, false, StringAlignment.Center, StringAlignment.Center, false, this.AttachForm, false);
			this.propStoreMap.CloneServer();
		}

		/// <summary>
		/// Two argument types are handled: channel name option arguments are resolved through the
		/// priority stack, and plain name arguments are built directly; any other type is ignored.
		/// </summary>
		private void OnPathNameDisplayChanged(object sender, EventArgs e) {
			ChannelNameOptionDisplayValueEventArgs nameArgs = e as ChannelNameOptionDisplayValueEventArgs;
			if (nameArgs != null) {
				ChannelNameOptionDisplayValueEventArgs channelOptionNameArgs = nameArgs;
				// A null result leaves the previous name in place and skips the redraw.
				string name = ChannelNameOptionPriorityStack.GetChannelNameOptionDerivedString(channelOptionNameArgs);
				if (name != null) {
					this.firstData = name;
					this.OrderAssistant();
				}
			}
			else {
				NameDisplayValueEventArgs nameArgs2 = e as NameDisplayValueEventArgs;
				if (nameArgs2 != null) {
					NameDisplayValueEventArgs nameValueArgs = nameArgs2;
					// A non-empty format string is appended after a space, for example LongName
					// "Vox" with format "L" gives "Vox L"; otherwise the long name is used alone.
					string name = nameValueArgs.FormatCompString.Length > 0 ? nameValueArgs.LongName + " " + nameValueArgs.FormatCompString : nameValueArgs.LongName;
					if (name != null) {
						this.firstData = name;
						this.OrderAssistant();
					}
				}
			}
		}

		private void OnDspDeallocatedDisplayChanged(object sender, ValueEventArgs e) {
			LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs != null) {
				// Only a flickering LED marks the DSP as deallocated; a steady LED counts as
				// false.
				this.outputMap = ledValueEventArgs.LedStatus == LedStatus.LedFlicker;
				this.OrderAssistant();
			}
		}

		private void OnPathTypeDisplayChanged(object sender, ValueEventArgs e) {
			StringListValueEventArgs sevArg = e as StringListValueEventArgs;
			if (sevArg == null) {
				return;
			}

			// Of all the path type strings it keeps only the longest.
			this.dataHeader = sevArg.LongestString();
			this.SelectDeployment();
		}

		private void OnShowModeDisplayChanged(object sender, ValueEventArgs e) {
			EnumValueEventArgs<PathLabelLcd> enumValueEventArgs = e as EnumValueEventArgs<PathLabelLcd>;
			if (enumValueEventArgs == null) {
				return;
			}

			this.valuesMap = enumValueEventArgs.EnumValue;
			this.SelectDeployment();
		}

		private void OnPathNumberDisplayChanged(object sender, ValueEventArgs e) {
			var txtValueEventArgs = e as TextValueEventArgs;
			if (txtValueEventArgs == null) {
				return;
			}

			this.reasonMap = txtValueEventArgs.TxtValue;
			this.SelectDeployment();
		}

		private void OnPathFormatDisplayChanged(object sender, ValueEventArgs e) {
			var txtValueEventArgs = e as TextValueEventArgs;
			if (txtValueEventArgs == null) {
				return;
			}

			this.previousData = txtValueEventArgs.TxtValue;
			this.SelectDeployment();
		}

		/// <summary>
		/// Bus numbers are 1-based here and become array indexes inside UpdateSoloBusLegend.
		/// </summary>
		private void OnSoloBus1DisplayChanged(object sender, ValueEventArgs e) {
			this.UpdateSoloBusLegend(1, e);
		}

		private void OnSoloBus2DisplayChanged(object sender, ValueEventArgs e) {
			this.UpdateSoloBusLegend(2, e);
		}

		private void UpdateSoloBusLegend(int soloBus, ValueEventArgs e) {
			EnumValueEventArgs<PathMainSoloFeedPoint> enumValueEventArgs = e as EnumValueEventArgs<PathMainSoloFeedPoint>;
			if (enumValueEventArgs == null) {
				return;
			}

			// A feed from the channel output shows no legend.
			if (enumValueEventArgs.EnumValue == PathMainSoloFeedPoint.ChannelOutput) {
				this.activeFont[soloBus - 1] = string.Empty;
			}
			else {
				soloBus--;
				// After the decrement, bus 1 uses index 0 and letter 65 + 0 = 'A', giving "SA:"
				// plus the two-character feed name; bus 2 gives "SB:".
				this.activeFont[soloBus] = "S" + ((char)(65 + soloBus)).ToString(CultureInfo.InvariantCulture) + ":" + SoloFeedNames.TwoCharDisplayName(enumValueEventArgs.EnumValue);
			}
			this.SelectDeployment();
		}

		private void OnFlipToFaderDisplayChanged(object sender, ValueEventArgs e) {
			LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null) {
				return;
			}

			// Only a flickering LED means flip-to-fader is on; a repeated report of the same state
			// does nothing.
			var relayState = ledValueEventArgs.LedStatus == LedStatus.LedFlicker;
			if (relayState != this.pathCount) {
				this.pathCount = relayState;
				if (!this.pathCount) {
					// When flip-to-fader ends, the validity saved by Prepare during the flip
					// becomes the drawn validity again.
					this.firstUrl = this.optionsLength;
				}
				this.SelectDeployment();
			}
		}
		#endregion Methods XML_Documented

		
		////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Draws the fader position of the owning tile on its bitmap, using a law built from the current connection.
		/// </summary>
		////////////////////////////////////////////////////////////////////////
		public class SelectionResolverStubLoader : ConnectionConverterStubLoader {
			#region Fields
			/// <summary>
			/// The tile whose bitmap and layout fields this resolver uses.
			/// </summary>
			private readonly ConditionSerializerStubLoader owner;
			/// <summary>
			/// The law built from the last connection; it maps a real value to a fader control
			/// position.
			/// </summary>
			protected ILaw managerSet;
			/// <summary>
			/// Control position of the value zero, or null when the travel range does not include
			/// zero.
			/// </summary>
			protected int? lineEnabled;
			/// <summary>
			/// Snapshot of the connection the law was built from; the later change checks compare
			/// against it.
			/// </summary>
			private PrepareEventArgs lastPrepareArgs;
			#endregion Fields

			#region Constructors (1)

			public SelectionResolverStubLoader(ConditionSerializerStubLoader urlList) : base() {
				this.owner = urlList;
			}
			#endregion Constructors (1)

			#region properties
			/// <summary>
			/// These properties read the owner's fields on every access, so the resolver always
			/// uses the owner's current layout.
			/// </summary>
			private AddinTokenStubLoader propStoreMap => this.owner.propStoreMap;
			private int lineInitialized => this.owner.lineInitialized;
			private int activeSession => this.owner.activeSession;
			private int lockCache => this.owner.lockCache;
			private int versionCollection => this.owner.versionCollection;
			private int syncObject => this.owner.syncObject;
			#endregion properties

			#region Fader-Control-PublishClient
			/// <summary>
			/// Explicit implementation, so it is reached only through a
			/// ConnectionConverterStubLoader reference, as the update queue's worker uses. A
			/// WellFilled connection draws nothing here and waits for SplitAddin.
			/// </summary>
			void
			ConnectionConverterStubLoader.PublishClient(PrepareEventArgs urlList) {
				if (urlList.OutputValid != OutputValidity.WellFilled) {
					FormAttributeStubLoader conformalBitmap = this.propStoreMap.Bitmap;
					if (conformalBitmap != null) {
						conformalBitmap.ListMemory(
						FormAttributeStubLoader.userDataID,
						this.lineInitialized,
						this.activeSession,
						this.lockCache,
						this.versionCollection);
						this.propStoreMap.CloneServer();
					}
				}
			}
			#endregion Fader-Control-PublishClient

			///////////////////////////////////////////////////////////////////////////
			/// <summary>
			/// Create the law for this fader given the values and limits described in the connection
			/// when the PrepareArgs changes, and find the zero position when the travel spans zero.
			/// Keeps a copy of the connection arguments.
			/// </summary>
			///////////////////////////////////////////////////////////////////////////
			private void ChangeConnection(PrepareEventArgs prepareArgs) {
				if (prepareArgs != null) {
					if (this.lastPrepareArgs == null || !this.lastPrepareArgs.Equals(prepareArgs)) {
						// The arguments are cloned only when they differ from the stored snapshot,
						// so the snapshot is not tied to the caller's object.
						this.lastPrepareArgs = (PrepareEventArgs)prepareArgs.Clone();
					}

					// Reset on every rebuild, so a connection whose travel does not span zero
					// leaves no stale zero position behind.
					this.lineEnabled = null;

					this.managerSet = LawBuilder.MakeMeALaw(this.lastPrepareArgs, this.owner.currentMessage - 1, 0, .25, false);
					RealPrepareEventArgs realPrepareEventArgs = this.lastPrepareArgs as RealPrepareEventArgs;
					if (realPrepareEventArgs != null) {  //realLaw
						// Example: a travel of -10 to +10 spans zero, so the zero position is
						// computed; a travel of 0 to 10 also counts, because both limits are
						// inclusive.
						if (realPrepareEventArgs.TravelMin <= 0 && realPrepareEventArgs.TravelMax >= 0) {
							this.lineEnabled = (int)this.managerSet.FunctionToControl(0);
						}
					}
				}
			}

			#region Fader-Control-SplitAddin
			void
			ConnectionConverterStubLoader.SplitAddin(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion, bool childUrl) {
				FormAttributeStubLoader conformalBitmap = this.propStoreMap.Bitmap;
				// The law is rebuilt only when new connection arguments differ from the snapshot,
				// so repeated values with the same connection reuse it.
				if (parentVersion != null && !parentVersion.Equals(this.lastPrepareArgs)) {
					this.ChangeConnection(parentVersion);
				}

				// Nothing is drawn without a bitmap, a stored connection, or a WellFilled
				// connection.
				if (conformalBitmap == null || this.lastPrepareArgs == null || this.lastPrepareArgs.OutputValid != OutputValidity.WellFilled) {
					return;
				}

				// The control position is kept as a double; each draw call truncates it to an int.
				var faderPercent = this.managerSet.FunctionToControl(cancelInitialized.RealValue);

				conformalBitmap.AttachConfig(this.lineInitialized, this.activeSession, this.lockCache, this.versionCollection);

				// Every tape and fader bitmap style draws through DetachBuilder; the centre and
				// notch text styles each use their own call; any other style draws nothing, but
				// CloneServer still runs.
				switch (this.lastPrepareArgs.DisplayAs) {
					case DisplayAs.TapePositionBitmap:
					case DisplayAs.TapeSolidBitmap:
					case DisplayAs.TapeSolidCenteredBitmap:
					case DisplayAs.TapeValueBitmap:
					case DisplayAs.TapeGangBitmap:
					case DisplayAs.TapePanBitmap:
					case DisplayAs.TapeWidthBitmap:
					case DisplayAs.TapeSendBitmap:
					case DisplayAs.TapeTrimBitmap:
					case DisplayAs.FaderBitmap:
					case DisplayAs.FaderPositionBitmap:
					case DisplayAs.FaderSolidBitmap:
					case DisplayAs.FaderSolidCenteredBitmap:
					case DisplayAs.FaderValueBitmap:
						conformalBitmap.DetachBuilder((int)faderPercent, this.lineEnabled, this.lineInitialized, this.activeSession, this.lockCache, this.versionCollection);
						break;
					case DisplayAs.FaderCenterText:
						conformalBitmap.SearchConfig((int)faderPercent, this.lineEnabled, this.lineInitialized, this.activeSession, this.lockCache, this.versionCollection);
						break;
					case DisplayAs.FaderNotchText:
						// The distance from the centre position is doubled. Example: syncObject 51
						// puts the centre at 50, so a fader position of 30 gives |30 - 50| * 2 =
						// 40.
						double val = Math.Abs(faderPercent - (this.syncObject - 1)) * 2;
						// Negative real values are flagged so the notch draw can tell which side
						// of the centre they lie on.
						var below = cancelInitialized.RealValue < 0;
						conformalBitmap.RemoveResource((int)val, below, this.lineInitialized, this.activeSession + 1, this.lockCache, this.versionCollection - 2);
						break;
				}
				this.propStoreMap.CloneServer();
			} //SplitAddin
			#endregion Fader-Control-SplitAddin
		}
	}
}
