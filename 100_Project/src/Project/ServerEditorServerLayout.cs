/*
 * Splits directory item names into a base name and an extension, and exposes drive-space changes
 * as a read-only text assigner function.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace Project
{
    public abstract class ServerEditorServerLayout
    {
		protected void LoadPage(DirItem item, int topOfFileExtension)
		{
			if (item.IsDirectoryType)
			{
				// Directories get an empty extension, and their ItemNameWithoutExtension is left
				// unchanged.
				item.FileExtension = "";
			}
			else
			{
			if (topOfFileExtension < 0)
			{
				topOfFileExtension = item.ItemName.Length;
			}
			// Example: for "song.wav" with index 4, the base name is "song" and the extension is
			// ".wav"; a negative index gives the whole name and an empty extension.
			item.ItemNameWithoutExtension = item.ItemName.Substring(0, topOfFileExtension);
			item.FileExtension = item.ItemName.Substring(topOfFileExtension);
			}
		}

        public abstract void EnablePane(DirItem item);
    }

    // Layout ---------------------------------------------------------------
    public class AssemblyListServerLayout : PRIRORA.AssignerLib.AssignerFunction
    {
        public AssemblyListServerLayout(string label)
            : base(
                label, AssignerRegularity.ReadOnly, 0, 0, DisplayAs.DisplayText, 
                null, InputValidity.VisibleAllowed, OutputValidity.AlwaysVisible,
                DisplayUnits.Text, LedColourType.NoLed, true)
        {
            // Subscribing before the update call lets any change event raised by that call reach
            // PrintDirectory.
            FileSystemFuncs.DiskMgr.DriveSpaceChanged += PrintDirectory;
            FileSystemFuncs.DiskMgr.UpdateDriveSpace(true);
        }

        private void PrintDirectory(object sender, DriveSpaceInfoValueEventArgs e)
        {
            try
            {
                // Exceptions from the display update are written to the console so they do not
                // propagate back into the disk manager's event raise.
                SendToDisplays(e);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("OnDriveSpaceChanged: Exception {0}", ex);
            }
        }

        /// <summary>
        /// Incoming values are ignored; this function only sends drive-space data out to displays.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            
        }
    }
}
