using System;
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
  /// <summary>Exposes a combined interface that allows the user to edit settings on any number
  /// of <see cref="IOCard.PartitionType">I/O cards</see> on the network.</summary>
  /// <remarks>This interface also provides managed access to an underlying space of dynamically
  /// allocated cache memory, but it does not provide mechanisms to prevent the user from
  /// performing actions that drastically increase cache memory requirements. Consumers are
  /// encouraged to pay attention to the <see cref="IOCard.PartitionType.HostedIOCards">set of
  /// associated I/O cards</see> held in the <see cref="IODevice.Memory.NodeEditor.QueueAttribute">
  /// memory</see> and to take appropriate action in their context should the memory requirements
  /// prove troublesome.</remarks>
  public interface PartitionType : IODevice.Memory.NodeEditor.QueueAttribute
  {
    /// <summary>An array of deployments hosted by <c>this</c> instance.</summary>
    DeploymentLoader[] HostedIOCards { get; }
    
    /// <summary>The <see cref="PRIRORA.RalneRen.SettingsViewer.IRealValueSetting"/> responsible for
    /// presenting configuration options for the selected I/O card(s) to the user.</summary>
    IRealValueSetting QuoteConnection { get; }
    
    /// <summary>
    /// Members below carry no contract beyond their signatures; callers should rely only on the
    /// types shown.
    /// </summary>
    BuilderEditor AttentionClearAll { get; }
    
    bool ChangeComponent { get; }

    /// <summary>
    /// Takes an index and returns a 16-bit word; valid index ranges are set by implementations.
    /// </summary>
    ushort ProcessPackage (int index);

    bool RebuildMenu (int size);
    
    /// <summary>
    /// Both methods map a deployment and a set of cards to memory contexts.
    /// </summary>
    IODevice.Memory.IconContext[] EditContext (DeploymentLoader sender, IEnumerable<Io> cards);

    IODevice.Memory.IconContext[] AddDirectory (DeploymentLoader sender, IEnumerable<Io> cards);

    event EventHandler previousData;
  }
}
