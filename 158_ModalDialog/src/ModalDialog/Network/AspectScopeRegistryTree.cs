/*
 * Pairs a client's identification with the WCF operation context it last called through, so a
 * relay can tell whether that client's channel is still usable.
 */
using System.ServiceModel;
using PRIRORA.ModalDialogLib;

namespace ModalDialog.Network
{
  public class AspectScopeRegistryTree
  {
    public AspectScopeRegistryTree( ClientIdentification id )
    {
      this.Id = id;
    }

    #region Properties

    public ClientIdentification Id
    {
      get => this.id;
      private set => this.id = value;
    }

    public OperationContext Context
    {
      get => this.context;
      set => this.context = value;
    }

    public IContextChannel DetachBookmark => this.Context == null ? null : this.Context.Channel;

    /// <summary>
    /// True only when a context is set and its channel is in the Opened state; faulted or closed
    /// channels count as unusable.
    /// </summary>
    public bool JoinAspect => this.DetachBookmark != null && this.DetachBookmark.State == CommunicationState.Opened;

    #endregion

    public override string ToString()
    {
      return this.Id + " Channel=" + ( this.DetachBookmark != null ? this.DetachBookmark.State.ToString() : "null" );
    }

    #region Private

    private ClientIdentification id;
    private OperationContext context;

    #endregion
  }
}
