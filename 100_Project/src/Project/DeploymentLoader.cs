/*
 * Defines a base for work data that lives in a named file inside a directory, and one concrete
 * version that keeps project information in "Clients.dat". Saving writes Metadata to that file
 * through FileSerializableObject, and loading reads it back and then deletes the file.
 * PublishClient turns the loaded information into a ProjectMetadata, or returns null when nothing
 * has been loaded.
 */
using System.IO;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
	public abstract class DeploymentLoader : WorkElementData
	{
		public abstract string ReduceSelection { get; }
		public abstract ProjectMetadata PublishClient();
		protected DeploymentLoader() {}
		/// <summary>
		/// Returns true only when the file named by ReduceSelection sits directly in the given
		/// directory. For example, "C:\p" is checked as "C:\p\Clients.dat" for FunctionSerializer.
		/// </summary>
		public bool UncheckAction(string queryID)
		{
			return File.Exists(System.IO.Path.Combine(queryID, this.ReduceSelection));
		}
	}
	public class FunctionSerializer : DeploymentLoader, IProjectFile
	{
		private ProjectInfo activeFont;
		public FunctionSerializer() {}
		public ProjectInfo Metadata
		{
			get { return activeFont; }
			set { activeFont = value; }
		}
		void IProjectFile.SaveToFileSystem(string queryID) {
			FileSerializableObject<ProjectInfo>.ClearPlugin(Metadata, System.IO.Path.Combine(queryID, ReduceSelection));
		}
		void IProjectFile.LoadFromFileSystem(string queryID) {
			queryID = System.IO.Path.Combine(queryID, ReduceSelection);
			Metadata = FileSerializableObject<ProjectInfo>.QuoteStub(queryID);
			// The file is removed right after it is read, so UncheckAction on the same directory
			// returns false until the data is saved again.
			File.Delete(queryID);
		}
		public string ItemDetails() {
			return this.ReduceSelection;
		}
		public override string ReduceSelection { get { return "Clients.dat"; } }
		public override ProjectMetadata PublishClient()
		{
			// SystemInfoStr always uses the display name of SampleRate.USER_2, whatever the
			// metadata holds.
			return Metadata == null ? null : new ProjectMetadata
			{
				MajorVersion = Metadata.MajorVersion,
				MinorVersion = Metadata.MinorVersion,
				SystemModel = Metadata.SystemModel,
				SavedClients = Metadata.ProxyClients,
				SystemSoftwareVersionsStr = Metadata.SystemSoftwareVersion,
				FullPathOnDisk = Metadata.FullPath,
				IsTemplateFile = Metadata.IsSystemTemplate,
				SystemInfoStr = ProjectMetadata.MakeSystemInfoStr(this.Metadata.SystemModel.ToString(), PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(PRIRORA.NetworkTypes.SampleRate.USER_2))
			};
		}
		public override string ToString() { return Metadata == null ? string.Empty : Metadata.ToString(); }
	}
}
