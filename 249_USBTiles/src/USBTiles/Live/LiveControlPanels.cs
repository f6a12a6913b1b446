/*
 * Builds the controls of one 64-type tile and draws screen labels for its tiles. The
 * DomainHelperServerLayout constructor runs four setup calls with its private constants, then
 * creates every switch, position, touch and encoder object, each bound by index into
 * containerCollection, sessionInitialized, valuesCache and outputSet. Each touch object is handed
 * the position object created just before it, and both go through FormatDevice. ReplaceContext
 * runs last and registers test functions with the shared StreamTokenServerLayout singleton.
 * TeltanexSetServerLayout draws text into idSet.Bitmap through SaveMenu and then calls
 * InsertEditor to finish each drawing pass.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using USBTiles;

namespace USBTiles.Live
{
	public class DomainHelperServerLayout : NodeListServerLayout
	{
		public const int rootTimer = 3;
		/// <summary>
		/// Passed only to DisconnectQueue, the first setup call in the constructor.
		/// </summary>
		const int childSession = 84;
		/// <summary>
		/// Used three ways: as the FaderTB slot in containerCollection and outputSet, and as the
		/// first sessionInitialized and valuesCache index of the bottom encoders. Changing it moves
		/// all three together.
		/// </summary>
		const int @lock = 20;
		/// <summary>
		/// Passed only to InsertXmlFile during the constructor's setup steps.
		/// </summary>
		const int sessionHeader = 24;
		/// <summary>
		/// Used both as the EQ.Select slot and as the upper bound of the push-switch loop in
		/// ReplaceContext, so a change to it also changes how many test functions are registered.
		/// </summary>
		const int parentCategory = 32;
		/// <summary>
		/// Passed only to DeployProject during setup.
		/// </summary>
		const int windowHandle = 63;
		/// <summary>
		/// Sets how many DCOK switches are built, and is also the first argument to ReduceBuilder.
		/// </summary>
		const int variableInitialized = 2;



		/// <summary>
		/// The four setup calls run before any control is built. Every control after them takes its
		/// slot by a fixed index, and ReplaceContext is called last, once all encoders exist.
		/// </summary>
		public DomainHelperServerLayout( int nextPropStore, ConditionStackServerLayout syncObjectCache)
			: base(nextPropStore, TileType.Tile64, syncObjectCache, 0.8, 1.0, 0.88)
		{
			// Build Tile
			DisconnectQueue(childSession);
			DeployProject(windowHandle);
			InsertXmlFile(sessionHeader);
			ReduceBuilder(variableInitialized, 0);

			Assigner an = Assigner.TheAssigner;

			// The DCOK switch for index p takes containerCollection[61 + p], so with two switches
			// the slots are 61 and 62.
			int conditionSet = 61;

			//First All the switches and buttons
			
			// DCOK Switches
			for (int p = 0; p < variableInitialized; p++)
			{
				{
					new ProjectSettingsServerLayout(this, "ControlTile.Switch.DCOKStatus", AssignerRegularity.Fine, 0, p, containerCollection[conditionSet]);
				}
				// Binds the State of switch p to the State of the PsuPowerStatus function with the
				// same index p, pairing each switch with one function index.
				an.AssignByName("ControlTile.Switch.DCOKStatus", AssignerRegularity.Fine, 0, p, AssignerControlLocation.State, "PsuPowerStatus", AssignerRegularity.Fine, 0, p, AssignerFunctionLocation.State);
				conditionSet++;
			}

			// Three Brightness tiles
			conditionSet = 5;
			// Starts at 1 because index 0 of sessionInitialized and valuesCache belongs to the
			// trim control further down.
			int brightness = 1;
			// Each pass builds a switch, a position and a touch object. Screen takes
			// containerCollection[5] and index 1 of sessionInitialized and valuesCache, Surface
			// takes 6 and 2, and Lights takes 7 and 3.
			foreach (string prefix in new[] { "ControlTile.Brightness.Screen.", "ControlTile.Brightness.Surface.", "ControlTile.Brightness.Lights." })
			{
				// Switch
				new ProjectSettingsServerLayout(this, prefix + "Switch", AssignerRegularity.Fine, 0, 0, containerCollection[conditionSet++], null, ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
				// Position
				QueueServiceServerLayout rotationX = new QueueServiceServerLayout(prefix + "Position", AssignerRegularity.Fine, 0, 0, sessionInitialized[brightness], (LineLoaderServerLayout)null);
				// The position object is registered first and then passed to the touch object's
				// constructor, so the touch control has its position to refer to.
				FormatDevice(rotationX);
                // Touch
                FormatDevice(new ViewFactoryServerLayout(prefix + "Touch", AssignerRegularity.Fine, 0, 0, valuesCache[brightness], rotationX));
				// Advanced by hand while conditionSet advances through the postfix inside the
				// switch call, so both move one step on each pass.
				brightness++;
			}


			// Trim On/Off
			new ProjectSettingsServerLayout( this, "ControlTile.Input.Trim.Switch", AssignerRegularity.Fine, 0, 0, containerCollection[0]);
			// Trim Position
			{
				// Unlike the brightness positions, which pass null, the trim position is given
				// outputSet[64] as its last argument.
				QueueServiceServerLayout trimRotation = new QueueServiceServerLayout("ControlTile.Input.Trim.Position", AssignerRegularity.Fine, 0, 0, sessionInitialized[0], outputSet[64]);
				FormatDevice(trimRotation);
                // Trim Touch
                FormatDevice(new ViewFactoryServerLayout("ControlTile.Input.Trim.Touch", AssignerRegularity.Fine, 0, 0, valuesCache[0], trimRotation));
                // All Scrolled Tiles with FallBack to Set Internal Values
                new ProjectSettingsServerLayout(this, "ControlTile.Input.Solo", AssignerRegularity.Fine, 0, 0, containerCollection[1], outputSet[1]);
                // From here most switches take the same index in containerCollection and
                // outputSet. Some add ConnectionCollectionServerLayout.State as an extra argument
                // and the others leave it out, so copying a line also copies that choice.
                new ProjectSettingsServerLayout(this, "ControlTile.Input.Select", AssignerRegularity.Fine, 0, 0, containerCollection[2], outputSet[2], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Input.Polarity", AssignerRegularity.Fine, 0, 0, containerCollection[3], outputSet[3], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Input.Attention", AssignerRegularity.Fine, 0, 0, containerCollection[4], outputSet[4]);

                // The Time group uses slots 9 to 11 in both collections.
                new ProjectSettingsServerLayout(this, "ControlTile.Time.Select", AssignerRegularity.Fine, 0, 0, containerCollection[9], outputSet[9], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Time.DelayIn", AssignerRegularity.Fine, 0, 0, containerCollection[10], outputSet[10], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Time.AllPassIn", AssignerRegularity.Fine, 0, 0, containerCollection[11], outputSet[11], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);

                new ProjectSettingsServerLayout(this, "ControlTile.Setup.Select", AssignerRegularity.Fine, 0, 0, containerCollection[12], outputSet[12], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                
                new ProjectSettingsServerLayout(this, "ControlTile.Aux.Select", AssignerRegularity.Fine, 0, 0, containerCollection[17], outputSet[17], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Stem.Select", AssignerRegularity.Fine, 0, 0, containerCollection[18], outputSet[18], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Master.Select", AssignerRegularity.Fine, 0, 0, containerCollection[19], outputSet[19], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                // FaderTB takes slot 20 through @lock, which sits between Master at 19 and VCA_MG
                // at 21.
                new ProjectSettingsServerLayout(this, "ControlTile.FaderTB.Select", AssignerRegularity.Fine, 0, 0, containerCollection[@lock], outputSet[@lock], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.VCA_MG.Select", AssignerRegularity.Fine, 0, 0, containerCollection[21], outputSet[21], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Home.Select", AssignerRegularity.Fine, 0, 0, containerCollection[22], outputSet[22], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                
                // EQ.Select takes slot 32 through parentCategory, the same constant that bounds
                // the push-switch loop in ReplaceContext.
                new ProjectSettingsServerLayout(this, "ControlTile.EQ.Select", AssignerRegularity.Fine, 0, 0, containerCollection[parentCategory], outputSet[parentCategory], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.EQ.FiltersIn", AssignerRegularity.Fine, 0, 0, containerCollection[33], outputSet[33], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.EQ.EqIn", AssignerRegularity.Fine, 0, 0, containerCollection[34], outputSet[34], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                
                new ProjectSettingsServerLayout(this, "ControlTile.Insert.Select", AssignerRegularity.Fine, 0, 0, containerCollection[36], outputSet[36], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Insert.In", AssignerRegularity.Fine, 0, 0, containerCollection[37], outputSet[37]);
                new ProjectSettingsServerLayout(this, "ControlTile.Insert.A", AssignerRegularity.Fine, 0, 0, containerCollection[38], outputSet[38]);
                new ProjectSettingsServerLayout(this, "ControlTile.Insert.B", AssignerRegularity.Fine, 0, 0, containerCollection[39], outputSet[39]);

                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.Select", AssignerRegularity.Fine, 0, 0, containerCollection[52], outputSet[51], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.CompIn", AssignerRegularity.Fine, 0, 0, containerCollection[53], outputSet[52], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.CompSolo", AssignerRegularity.Fine, 0, 0, containerCollection[54], outputSet[53]);
                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.CompTube", AssignerRegularity.Fine, 0, 0, containerCollection[55], outputSet[54]);
                // The Gate controls use slots 35, 16 and 14, which lie outside the Dynamics block,
                // so their indices don't follow the line order.
                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.GateIn", AssignerRegularity.Fine, 0, 0, containerCollection[35], outputSet[35], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.GateSolo", AssignerRegularity.Fine, 0, 0, containerCollection[16], outputSet[16]);
                new ProjectSettingsServerLayout(this, "ControlTile.Dynamics.GateExpander", AssignerRegularity.Fine, 0, 0, containerCollection[14], outputSet[14]);
                
                new ProjectSettingsServerLayout(this, "ControlTile.Pan.Select", AssignerRegularity.Fine, 0, 0, containerCollection[13], outputSet[13], ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State);
                
                new ProjectSettingsServerLayout(this, "ControlTile.Context.TopLeft", AssignerRegularity.Fine, 0, 0, containerCollection[48], outputSet[48]);
                new ProjectSettingsServerLayout(this, "ControlTile.Context.BottomLeft", AssignerRegularity.Fine, 0, 0, containerCollection[49], outputSet[49]);
                new ProjectSettingsServerLayout(this, "ControlTile.Context.BottomRight", AssignerRegularity.Fine, 0, 0, containerCollection[50], outputSet[50]);
                // Context.Switch takes no outputSet entry, unlike the three Context buttons above
                // it.
                new ProjectSettingsServerLayout(this, "ControlTile.Context.Switch", AssignerRegularity.Fine, 0, 0, containerCollection[51]);

                // Main Context
                {
                    // Uses index 23 of sessionInitialized and valuesCache, which follows the
                    // bottom encoders at 20 to 22. Its outputSet[82] follows the right encoders at
                    // 76 to 81.
                    QueueServiceServerLayout rotationX = new QueueServiceServerLayout("ControlTile.Context.Position", AssignerRegularity.Fine, 0, 0, sessionInitialized[23], outputSet[82]);
                    FormatDevice(rotationX);
                    FormatDevice(new ViewFactoryServerLayout("ControlTile.Context.Touch", AssignerRegularity.Fine, 0, 0, valuesCache[23], rotationX));
                }

                // Screen Left

                // Knobs
                int position = 67;
                // For i from 1 to 6, the left encoders use sessionInitialized and valuesCache 4 to
                // 9, containerCollection 23 to 28 and outputSet 67 to 72. Each switch gets its own
                // encoder's position object as its last argument.
                for (int p = 4, port = 23, i = 1; i <= 6; i++)
                {
                    // Position
                    StreamResolverServerLayout rotationX = new StreamResolverServerLayout("ControlTile.Encoder.ScreenLeft.Position", AssignerRegularity.Fine, 0, i, sessionInitialized[p], outputSet[position++]);
                    FormatDevice(rotationX);
                    // Touch
                    FormatDevice(new ViewFactoryServerLayout("ControlTile.Encoder.ScreenLeft.Touch", AssignerRegularity.Fine, 0, i, valuesCache[p], rotationX));
                    // Switch
                    new ProjectSettingsServerLayout(this, "ControlTile.Encoder.ScreenLeft.Switch", AssignerRegularity.Fine, 0, i, containerCollection[port++], null, ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State, default(DialogSettingsServerLayout.WindowSettingsServerLayout), ProjectSettingsServerLayout.ContextLoaderServerLayout.Default, rotationX);

                    // p is advanced here by hand, while port and position advance through the
                    // postfix increments inside the constructor arguments.
                    p++;
                }

                // Screen Right

                // Knobs
                position = 76;
                // For i from 1 to 6, the right encoders use sessionInitialized and valuesCache 12
                // to 17, containerCollection 42 to 47 and outputSet 76 to 81.
                for (int p = 12, port = 42, i = 1; i <= 6; i++)
                {
                    // Position
                    StreamResolverServerLayout rotationX = new StreamResolverServerLayout("ControlTile.Encoder.ScreenRight.Position", AssignerRegularity.Fine, 0, i, sessionInitialized[p], outputSet[position++]);
                    FormatDevice(rotationX);
                    // Touch
                    FormatDevice(new ViewFactoryServerLayout("ControlTile.Encoder.ScreenRight.Touch", AssignerRegularity.Fine, 0, i, valuesCache[p], rotationX));
                    // Switch
                    new ProjectSettingsServerLayout(this, "ControlTile.Encoder.ScreenRight.Switch", AssignerRegularity.Fine, 0, i, containerCollection[port++], null, ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State, default(DialogSettingsServerLayout.WindowSettingsServerLayout), ProjectSettingsServerLayout.ContextLoaderServerLayout.Default, rotationX);

                    p++;
                }


                // Screen Bottom

                // Knobs
                position = 73;
                // For i from 1 to 3, the bottom encoders use sessionInitialized and valuesCache 20
                // to 22, containerCollection 29 to 31 and outputSet 73 to 75. Together with the
                // other encoders and the context position, this fills outputSet 67 to 82 with no
                // gaps.
                for (int p = @lock, port = 29, i = 1; i <= 3; i++)
                {
                    // Position
                    StreamResolverServerLayout rotationX = new StreamResolverServerLayout("ControlTile.Encoder.ScreenBottom.Position", AssignerRegularity.Fine, 0, i, sessionInitialized[p], outputSet[position++]);
                    FormatDevice(rotationX);
                    // Touch
                    FormatDevice(new ViewFactoryServerLayout("ControlTile.Encoder.ScreenBottom.Touch", AssignerRegularity.Fine, 0, i, valuesCache[p], rotationX));
                    // Switch
                    new ProjectSettingsServerLayout(this, "ControlTile.Encoder.ScreenBottom.Switch", AssignerRegularity.Fine, 0, i, containerCollection[port++], null, ProjectSettingsServerLayout.ConnectionCollectionServerLayout.State, default(DialogSettingsServerLayout.WindowSettingsServerLayout), ProjectSettingsServerLayout.ContextLoaderServerLayout.Default, rotationX);

                    p++;
                }





                // Called inside the trim block, after every control has been created.
                ReplaceContext();
			}
		}
        /// <summary>
        /// Registers 32 push-switch test functions, indices 1 to 32, and then 17 encoder test
        /// functions, indices 1 to 17, all on the one shared singleton instance. Each constructor
        /// run adds another set.
        /// </summary>
        void ReplaceContext()
		{
			StreamTokenServerLayout oprItem = Singleton<StreamTokenServerLayout>.Instance;
			for (int q = 1; q <= parentCategory; q++)
			{
				oprItem.SelectNetwork(new ActivityDesignerServerLayout("ControlTile.TestPushSwitchFunction", AssignerRegularity.Fine, 0, q));
			}

			for (int q = 1; q <= 17; q++)
			{
				oprItem.SelectNetwork(new GroupTokenServerLayout("ControlTile.TestEncoderFunction", AssignerRegularity.Fine, 0, q));
			}
		}


        /// <summary>
        /// Forwards the value to base.UnregisterServer rather than to the base AttachOptions, and
        /// adds nothing of its own.
        /// </summary>
        public override void AttachOptions(ushort nextPropStore)
		{
			base.UnregisterServer(nextPropStore);
		}


        /// <summary>
        /// Refresh ALL controls and tiles
        /// </summary>
        public override void BuildDirectory(ushort nextPropStore)
		{
			// Only sets OpenQueue on every entry of keywordsPosition to the given value, widened
			// to int. An empty collection leaves nothing to change.
			foreach (AddinInvokerServerLayout yToken in keywordsPosition)
			{
				yToken.OpenQueue = (int)nextPropStore;
			}
		}
	}

    /// <summary>
    /// Passes all seven constructor arguments unchanged to DatabaseServerLayout, and overrides two
    /// drawing hooks to write labels into idSet.Bitmap.
    /// </summary>
    public class TeltanexSetServerLayout : DatabaseServerLayout
	{
		public TeltanexSetServerLayout(NodeListServerLayout nextPropStore, string syncObjectCache,
			AssignerRegularity activeManager, int wrapperDisposed, int firstName, int filterInitialized, DomainManagerServerLayout timerInstance)
			: base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized, timerInstance) { }

		/// <summary>
		/// Draws the extra ProcessTextFile layer first, only when pathToken is set, then the large
		/// centred text, which also receives pathToken as its last argument. InsertEditor comes
		/// after all drawing.
		/// </summary>
		protected override void HideDomain()
		{

			if (pathToken)
			{
				// Draw bar around bitmap to show acceleration active
				idSet.Bitmap.ProcessTextFile(ProcessConverterServerLayout.firstKeywords, cancelID, fontAvailable);
			}


			idSet.Bitmap.SaveMenu(currentNode, cancelID, fontAvailable, firstReason, nextSession,
				ProjectTableServerLayout.ControlOptionsServerLayout.Large, true, StringAlignment.Center, StringAlignment.Center, true, false, pathToken);

			idSet.InsertEditor();
		}


        /// <summary>
        /// Write text to screen labels that are values or encoder readouts
        /// </summary>
        /// Some controls USE Label as well as value and control labels
        protected void BatchBuildAssistant()
		{

			// Picks one of two label sources. When userDataPosition equals QMenuSelected, both
			// texts come from childLog, which must then hold at least two entries. Otherwise the
			// first text joins nextKeywords and wrapperInstance, and the second is versionCache.
			bool barLabel = userDataPosition == PathLabelLcd.QMenuSelected;

			string focusManager = barLabel
				? childLog[0]
				: string.Format("{0}{1}", nextKeywords, wrapperInstance);

			string maxCount = barLabel
				? childLog[1]
				: versionCache;

			// Middle for both
			int queue = barLabel
				? 0
				: 8;

			// Label is stored relationally
			// Using a simple add is the best way to move params around in an
			// ever changing settings window
			idSet.Bitmap.SaveMenu(focusManager, idID, firstUserData, dataInstance + queue, uriMap, ProjectTableServerLayout.ControlOptionsServerLayout.Small, false, StringAlignment.Near, StringAlignment.Far, true, ProcessOptions, false);
			// With queue 8, the first label's fourth argument grows by 8 and the second label's
			// second argument shifts by 8 while its fourth shrinks by 8. With queue 0, both labels
			// use the plain values.
			idSet.Bitmap.SaveMenu(maxCount, firstData + queue, firstUserData, dataInstance - queue, uriMap, ProjectTableServerLayout.ControlOptionsServerLayout.Small, false, StringAlignment.Far, StringAlignment.Far, true, ProcessOptions, false);
			// Called once after both labels, so the two texts are finished together.
			idSet.InsertEditor();
		}


        /// <summary>
        /// Regular screen tiles require three labels:
        /// - Control Label (scrolled)
        /// - Parameter Label (value AND scrolled)
        /// - Value Label
        /// Finally, the Parameter/Value label is updated depending on
        /// Mute and encoder state BECAUSE the label originates from Selected Label
        protected override void UnregisterToolbar()
		{
			// When ProcessOptions is false, the two-label layout of BatchBuildAssistant is drawn
			// instead and the extended label is skipped.
			if (!ProcessOptions)
			{
				BatchBuildAssistant();
				return;
			}

			// ProcessOptions is always true at this point, so scrollTrigger only tests whether
			// previousId is non-empty. A null previousId would throw here.
			bool scrollTrigger = ProcessOptions && previousId.Length > 0;

			// The comparison is exact and case-sensitive. For "Fader" an empty string is drawn,
			// yet scrollTrigger, computed from the original value, stays true.
			string text = previousId.Equals("Fader") ? string.Empty : previousId;

			idSet.Bitmap.SaveMenu(text, windowInstance, lastKeywords, keywordsToken, messageAvailable,
				ProjectTableServerLayout.ControlOptionsServerLayout.Extended, true, StringAlignment.Center, StringAlignment.Center, true, scrollTrigger, false);
			idSet.InsertEditor();
		}
	}
	
	/// <summary>
	/// Holds only named byte constants and no instance state.
	/// </summary>
	class DialogTreeServerLayout
	{
		// Symbols
		public const byte nextPropStore = 20;
		public const byte syncObjectCache = 23;
		public const byte activeManager = 37;
		public const byte wrapperDisposed = 24;
		public const byte firstName = 25;
		public const byte filterInitialized = 26;

		public const byte timerInstance = 39;
		public const byte firstKeywords = 40;
		public const byte outputLength = 41;
		public const byte handlerDisposed = 45;
	}

}
