using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PatchRouting
{
	internal class DialogEditorMethodTree : AssignerFunction, IFileBrowserDisplayHandler
	{
		/// <summary>File browser driven by the displays</summary>
		private readonly AspectDesignerMethodTree browser;

		/// <summary>
		/// Initializes a new instance of the <see cref="DialogEditorMethodTree"/> class.
		/// </summary>
		/// <param name="name">Unique key for saving settings</param>
		/// <param name="control">Assigner control on screen.</param>
		/// <param name="noDestInputs">Number of inputs.</param>
		/// <param name="noDestOutputs">Number of outputs.</param>
		/// <param name="controlDetail">Details used to clamp the input value and to map the output control value</param>
		/// <param name="inputOverride">Access mask for inputs</param>
		/// <param name="outputOverride">Access mask for outputs</param>
		/// <param name="displayUnits">Units in which the output is displayed.</param>
		/// <param name="ledColourType">LED colour type.</param>
		/// <param name="isCommittable">Whether we need operator to push button to commit</param>
		public DialogEditorMethodTree(string name, AssignerRegularity control, int noDestInputs, int noDestOutputs, ValueEventArgs controlDetail = null, InputValidity inputOverride = InputValidity.InputValid, OutputValidity outputOverride = OutputValidity.OutputValid, DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType ledColourType = LedColourType.NotSet, bool isCommittable = true)
			: base(name, control, noDestInputs, noDestOutputs, DisplayAs.FileBrowser, controlDetail, inputOverride, outputOverride, displayUnits, ledColourType, isCommittable)
		{
			// The browser is built and filled before showfile commands are heard, so a shutdown
			// can never arrive for a browser that does not exist yet.
			browser = new AspectDesignerMethodTree(this, new BitmapDesignerMethodTree(), true);
			browser.UpdateBrowser();
			ListenForShowfileCommands();
		}

		/// <summary>
		/// Overrides Input to interpret each message received on the input.
		/// </summary>
		/// <param name="e">Message parameters that need to be parsed according to actInfo protocol.</param>
		protected override void Input(ValueEventArgs e)
		{
			// Every message on the input is passed to the browser unchanged; this function holds
			// no state of its own.
			browser.InputFromDisplay(e);
		}

		/// <summary>
		/// Send commands back to the displays.
		/// </summary>
		/// <param name="guiData">The GUI data to send to the displays. For now - gets globally distributed.</param>
		public void SendBrowseData(ValueEventArgs guiData)
		{
			// Goes to every display rather than the one that asked.
			SendToDisplays(guiData);
		}

		/// <summary>
		/// Reports Error
		/// </summary>
		/// <param name="errorStr">Error that needs to reported</param>
		public void ReportError(string errorStr)
		{
			AllSendMessage(new ErrorMsgEventArgs(errorStr));
		}

		/// <summary>
		/// Create an object to listen to showfile command messages and handle them.
		/// </summary>
		private void ListenForShowfileCommands()
		{
			// The listener is bound by name to the showfile command details, so that name has to
			// match what the assigner publishes.
			AutoEventAssignerControl control = new AutoEventAssignerControl("PatchRoutingShowfileCommandStatusListener", AssignerRegularity.DisplayHelpManagerCommandStatus);
			control.DisplayChanged += OnShowfileCommand;
			Assigner.TheAssigner.AssignByName(control, "ShowfileCommandDetails");
		}

		/// <summary>
		/// Handle a showfile command; the browser is closed when the showfile shuts down.
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">Command details.</param>
		private void OnShowfileCommand(object sender, System.EventArgs e)
		{
			// Other command types and other event argument kinds are ignored.
			if (e is CommandDetailsValueEventArgs commandDetails && commandDetails.CmdType == CommandType.ShowfileShutdown)
			{
				browser.ReduceAddin();
			}
		}

		/// <summary>
		/// Directories show their item name; files show the display name from their metadata
		/// instead.
		/// </summary>
		public class BitmapDesignerMethodTree : DisplayNameCreator
		{
			/// <summary>
			/// Makes the display name.
			/// </summary>
			/// <param name="di">The item.</param>
			public override void MakeDisplayName(DirItem di)
			{
				// The name is split at the last dot, so "a.b.csv" gives extension "csv"; with no
				// dot the index is -1.
				SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));
				di.UIName = (di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName);
			}
		}
	}
}
