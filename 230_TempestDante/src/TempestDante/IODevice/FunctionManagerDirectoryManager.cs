/*
 * Changes a device's local ownership state automatically as local controllers attach and detach.
 * Once the attachment provider exists, either at construction or when it registers later, the
 * first controller attaching moves the state to AutomaticallyControlled. The last one detaching
 * moves it back to Uncontrolled. Every change goes through TrySetLocalOwnershipState, where any
 * imported inhibitor can veto it and the parameter is set only when its current value is in an
 * allowed list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.ProjectLib;

namespace PRIRORA.TempestDante.IODevice
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof(IServerBootstrapComponent))]
  internal sealed class FunctionManagerDirectoryManager : ServerBootstrapComponent
  {
    private readonly ILooksUpOwnershipContext _ownershipContextLookup;
    private readonly HashSet<IInhibitsAutomaticLocalOwnership> _inhibitors;

    [ImportingConstructor]
    private FunctionManagerDirectoryManager(
       [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors,
       ILooksUpOwnershipContext ownershipContextLookup)
    {
      // The HashSet drops duplicate references; its order is unspecified, so when several
      // inhibitors would veto, which one is reported isn't fixed.
      _inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
      _ownershipContextLookup = ownershipContextLookup;

      // If no provider is registered yet, subscribing waits for the registration event.
      if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
      {
        ReportsLocalControllerAttachmentProvider.ProviderRegistered += HandleProviderRegistered;
      }
      else
      {
        SubscribeToLocalControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
      }
    }

    private static readonly TraceSource _devTraceSource = new SeverityTraceSource(
 "TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

    private void HandleProviderRegistered(object sender, EventArgs args)
    {
      PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
      // Unsubscribing before subscribing means the controller events are hooked up only once
      // through this path.
      ReportsLocalControllerAttachmentProvider.ProviderRegistered -= HandleProviderRegistered;
      SubscribeToLocalControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
    }

    private void SubscribeToLocalControllerAttachment(IReportsLocalControllerAttachment reportsLocalControllerAttachment)
    {
      reportsLocalControllerAttachment.AttachingFirstLocalController += HandleAttachingFirstLocalController;
      reportsLocalControllerAttachment.DetachingLastLocalController += HandleDetachingLastLocalController;
    }

    private void TrySetLocalOwnershipState(Address address, OwnershipState ownershipState, params OwnershipState[] stateCondition)
    {
      // The first inhibitor that returns true stops the change before any context lookup.
      var inhibitor = _inhibitors.FirstOrDefault(ia => ia.InhibitsAutomaticOwnership(address, ownershipState));
      if (inhibitor != null)
      {
        // Checked first so the address is formatted only when Verbose tracing is on; at the
        // Information level set here, it is off unless the switch is changed.
        if (_devTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
        {
          _devTraceSource.TraceEvent(TraceEventType.Verbose, 0,
              "Inhibited from setting ownership state of {0} to {1} by {2}.",
              FormatAddress(address), ownershipState, inhibitor);
        }

        return;
      }

      // A missing context or ownership parameter skips the change without any trace.
      IOwnershipContext ownershipContext = _ownershipContextLookup.GetOwnershipContext(address);
      if (ownershipContext == null)
        return;

      var parameter = ownershipContext.LocalOwnershipStateParameter;
      if (parameter == null)
        return;

      // The new state is requested only when the current value is one of the allowed prior states;
      // any other state is left as it is.
      if (!stateCondition.Contains(parameter.FormattedValue))
        return;

      _devTraceSource.TraceEvent(TraceEventType.Verbose, 0,
          "Automatically setting local ownership state of {0} to {1}.", FormatAddress(address), ownershipState);

      parameter.RequestSet(ownershipState);
    }

    private string FormatAddress(Address address)
    {
      return address.ToDecoratedString(DecoratedStringFlags.IncludeQuotes);
    }

    private void AcquireAutomaticOwnership(Address address)
    {
      // The null-conditional chain yields null when there is no project or server, and that counts
      // as no override.
      bool? flag = Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride");
      bool overrideManualOwnership = (flag.HasValue ? flag.GetValueOrDefault() : false);

      List<OwnershipState> states = new List<OwnershipState>
      {
        OwnershipState.Uncontrolled,
        OwnershipState.ControlledByOtherDevice
      };
      // With WithOwnershipOverride present, ownership this node took manually is also replaced;
      // without it, only Uncontrolled and ControlledByOtherDevice become AutomaticallyControlled.
      if (overrideManualOwnership)
      {
        states.Add(OwnershipState.ControlledByThisNode);
      }
      TrySetLocalOwnershipState(address, OwnershipState.AutomaticallyControlled, states.ToArray());
    }

    private void ReleaseAutomaticOwnership(Address address)
    {
      // Only automatic ownership is released, so a manually chosen state stays after the last
      // controller detaches.
      TrySetLocalOwnershipState(address, OwnershipState.Uncontrolled, OwnershipState.AutomaticallyControlled);
    }

    private void HandleAttachingFirstLocalController(object sender, IdEventArgs<Address> args)
    {
      AcquireAutomaticOwnership(args.Id);
    }

    private void HandleDetachingLastLocalController(object sender, IdEventArgs<Address> args)
    {
      ReleaseAutomaticOwnership(args.Id);
    }
  }
}
