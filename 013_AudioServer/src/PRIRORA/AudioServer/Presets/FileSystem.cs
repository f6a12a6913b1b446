/*
 * Links preset browsing to the assigner and display system, and sets how browsed items are named.
 * PresetNavigatorAssignerFunction is an assigner shown as a preset navigator. It sends all display
 * input to a PresetBrowserCommandHandler, which it creates with itself as the display handler, and
 * it passes browse data back to its displays and errors to the status bar. ShortDisplayNameCreator
 * names directories by their item name and files by their metadata display name.
 */
#region Using Directives

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.StatusBarLib;
using System.Collections.Generic;

#endregion Using Directives

namespace PRIRORA.AudioServer.Presets
{
    public class PresetNavigatorAssignerFunction : AssignerFunction, IFileBrowserDisplayHandler
    {
        private readonly PresetBrowserCommandHandler valuesMap;
        public PresetNavigatorAssignerFunction(string name, AssignerRegularity regularity, int syncObjectLength, int activeKeywords,
            DisplayNameCreator nameCreator, bool includeDirPicker, IEnumerable<string> fileExtensionsFilter)
            : base(name, regularity, syncObjectLength, activeKeywords, DisplayAs.DisplayAsPresetNavigator, null, InputValidity.InputValid, OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // The handler receives this object, which implements IFileBrowserDisplayHandler,
            // together with the name creator, directory-picker flag and extension filter.
            valuesMap = new PresetBrowserCommandHandler(this, nameCreator, includeDirPicker, fileExtensionsFilter);
        }

        public PresetBrowserCommandHandler BrowserCommandHandler => valuesMap;

        /// <summary>
        /// Every value arriving from a display goes to the browser handler; this class does no
        /// handling of its own.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            BrowserCommandHandler.InputFromDisplay(e);
        }

        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void ReportError(string errorStr)
        {
            // Errors go to the status bar as long-duration error messages rather than to the
            // navigator's displays.
            StatusBar.SendMessage(new ErrorMsgEventArgs(errorStr, StatusMessageDuration.Long));
        }
    }

    public class ShortDisplayNameCreator : DisplayNameCreator
    {
        public override void MakeDisplayName(DirItem di)
        {
            // The split point is the first dot, so for a multi-dot name like "a.b.preset"
            // everything after the first dot is treated as extension.
            SetNameAndExtension(di, di.ItemName.IndexOf('.'));
            // Files need ItemMetaData to be set before this runs, because their UI name is read
            // from it.
            di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
        }
    }
}
