/*
 * Sets up a dialog-manager job that loads from a file. The base receives a description built from
 * the file's bare name and the server's client list, and the constructor stores the full path,
 * sets two flags, builds the work elements and then calls ChangeGroup.
 */
namespace Project
{
  using System.IO;
  using PRIRORA.ProjectLib;
  using PRIRORA.UtilsLib;

  public class MemoryEditorServerLayout : DialogManagerServerLayout
  {
    #region Private Fields

    //
    // Fields...
    //
    private readonly string namesInstance;

    #endregion Private Fields

    #region Public Constructors

    public MemoryEditorServerLayout(string fileName)
      : base("Load from file: '" + Path.GetFileName(fileName) + "'", Singleton<StubProviderServerLayout>.Instance.Server.Clients.AttachNode())
    {
      this.namesInstance = fileName;
      this.ShowXmlFile = true;
      this.EditDrive = true;
      this.CreateWorkElements();
      this.ChangeGroup();
    }

    #endregion Public Constructors

    #region Private Methods

    private void CreateWorkElements()
    {
      // The full path, not the bare name used in the description, goes to the main work element.
      this.MainWorkElement = new DomainTokenServerLayout(this.JobId, this.Description, this.TargetProxies) { PathToZip = this.namesInstance };
      this.ErrorRecoveryWorkElement = new ReferenceSiteServerLayout(this.JobId, "Clear all after load error", this.TargetProxies);
      this.CancelRecoveryWorkElement = new AspectTreeServerLayout(this.JobId, "Dummy cancel work");
    }

    #endregion Private Methods
  }
}
