/*
 * Moves a device's local ownership state automatically as local controllers attach and detach. The
 * constructor hooks the attachment reporter now, or waits for the provider to register one and
 * then hooks it. When the first local controller attaches to an address, the state becomes
 * LocalHost if it is Unknown or Unowned. When the last one detaches, the state becomes Unowned if
 * it is LocalHost. Any imported inhibitor can veto a change. A change is requested through the
 * ownership context's parameter only when that context and parameter exist.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof (IServerBootstrapComponent))]
  internal sealed class AutomaticLocalOwnership : ServerBootstrapComponent
  {
    private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);
    private readonly ILooksUpOwnershipContext ownershipContextLookup;
    /// <summary>
    /// Built from the imported inhibitors, so one inhibitor instance imported twice counts once.
    /// </summary>
    private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;

    [ImportingConstructor]
    private AutomaticLocalOwnership([ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors, ILooksUpOwnershipContext ownershipContextLookup)
    {
      this.inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
      this.ownershipContextLookup = ownershipContextLookup;
      // The reporter may not exist yet at construction; in that case hooking is deferred until the
      // provider announces it.
      if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
        ReportsLocalControllerAttachmentProvider.ProviderRegistered += new EventHandler(this.OnProviderRegistered);
      else
        this.RegisterForControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
    }

    private void OnProviderRegistered(object sender, EventArgs e)
    {
      PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
      // Unsubscribes before hooking, so the attachment events are hooked only once even if the
      // provider registers again.
      ReportsLocalControllerAttachmentProvider.ProviderRegistered -= new EventHandler(this.OnProviderRegistered);
      this.RegisterForControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
    }

    private void RegisterForControllerAttachment(IReportsLocalControllerAttachment attachment)
    {
      attachment.AttachingFirstLocalController += new EventHandler<IdEventArgs<Address>>(this.OnAttachingFirstLocalController);
      attachment.DetachingLastLocalController += new EventHandler<IdEventArgs<Address>>(this.OnDetachingLastLocalController);
    }

    /// <summary>
    /// The first inhibitor that claims the address and target state stops the change. Without one,
    /// the change is made only if an ownership context and its state parameter exist and the
    /// current formatted value is one of fromStates. For example, a detach while the state is
    /// Unknown does nothing, because only LocalHost is listed.
    /// </summary>
    private void SetLocalOwnershipState(Address address, OwnershipState state, params OwnershipState[] fromStates)
    {
      IInhibitsAutomaticLocalOwnership ownership = this.inhibitors.FirstOrDefault<IInhibitsAutomaticLocalOwnership>(inhibitor => inhibitor.InhibitsAutomaticOwnership(address, state));
      if (ownership != null)
      {
        // Checks the switch first, so the address description is built only when verbose tracing
        // is on.
        if (AutomaticLocalOwnership.trace.Switch.ShouldTrace(TraceEventType.Verbose))
          AutomaticLocalOwnership.trace.TraceEvent(TraceEventType.Verbose, 0, "Inhibited from setting ownership state of {0} to {1} by {2}.", new object[3]
          {
            (object) this.Describe(address),
            (object) state,
            (object) ownership
          });
      }
      else
      {
        IOwnershipContext ownershipContext = this.ownershipContextLookup.GetOwnershipContext(address);
        if (ownershipContext == null)
          return;
        LocalOwnershipStateDeviceParameter ownershipStateParameter = ownershipContext.LocalOwnershipStateParameter;
        if (ownershipStateParameter == null)
          return;
        if (!((IEnumerable<OwnershipState>) fromStates).Contains<OwnershipState>(ownershipStateParameter.FormattedValue))
          return;
        AutomaticLocalOwnership.trace.TraceEvent(TraceEventType.Information, 0, "Automatically setting local ownership state of {0} to {1}.", new object[2]
        {
          (object) this.Describe(address),
          (object) state
        });
        // The change is requested through the parameter, not written directly.
        ownershipStateParameter.RequestSet(state);
      }
    }

    private string Describe(Address address)
    {
      return address.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.Short);
    }

    /// <summary>
    /// The first local controller moves Unknown or Unowned to LocalHost.
    /// </summary>
    private void OnFirstLocalControllerAttaching(Address address)
    {
      this.SetLocalOwnershipState(address, OwnershipState.LocalHost, new OwnershipState[2]
      {
        OwnershipState.Unknown,
        OwnershipState.Unowned
      });
    }

    /// <summary>
    /// The last detach releases ownership (Unowned, which reads back as Unknown) only from LocalHost.
    /// </summary>
    private void OnLastLocalControllerDetaching(Address address)
    {
      this.SetLocalOwnershipState(address, OwnershipState.Unowned, new OwnershipState[1]
      {
        OwnershipState.LocalHost
      });
    }

    /// <summary>
    /// Passes the event's address to the attach handler.
    /// </summary>
    private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
    {
      this.OnFirstLocalControllerAttaching(e.Id);
    }

    /// <summary>
    /// Passes the event's address to the detach handler.
    /// </summary>
    private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
    {
      this.OnLastLocalControllerDetaching(e.Id);
    }
  }
}
