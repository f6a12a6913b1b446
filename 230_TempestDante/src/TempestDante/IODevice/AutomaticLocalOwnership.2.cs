namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using SolteRen.Model;

    using PRIRORA.DanteDotNet.DeviceConfiguration.ConfigurationItem;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.ProjectLib;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Sets the initial ownership state of Dante audio elements based on local IP address activity.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AutomaticLocalOwnership : ServerBootstrapComponent
    {
        /// <summary>
        /// The tracing source for messages emitted by this class.
        /// </summary>
        private static readonly TraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

        /// <summary>
        /// Contains the <see cref="IOwnershipContext"/> objects associated with locally-owned Dante audio elements.
        /// </summary>
        private readonly ILooksUpOwnershipContext ownershipContextLookup;

        /// <summary>
        /// The set of objects that may potentially inhibit automatic setting of the ownership state of a
        /// Dante audio element.
        /// </summary>
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutomaticLocalOwnership"/> class.
        /// </summary>
        /// <param name="inhibitors">
        /// Contains the objects that may potentially inhibit automatic setting of the ownership state of a
        /// Dante audio element.
        /// </param>
        /// <param name="ownershipContextLookup">
        /// Used to obtain the ownership context of a Dante device element.
        /// </param>
        [ImportingConstructor]
        private AutomaticLocalOwnership(
            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors,
            ILooksUpOwnershipContext ownershipContextLookup)
        {
            this.inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
            this.ownershipContextLookup = ownershipContextLookup;
            // The attachment provider may not be registered yet when this part is composed. Until
            // it is, subscription waits for ProviderRegistered, so no controller event is lost and
            // no double subscription happens.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
            {
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += this.OnProviderRegistered;
            }
            else
            {
                this.SubscribeToControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
            }
        }

        private void OnProviderRegistered(object sender, EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
            // ReSharper disable once PossibleNullReferenceException
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= this.OnProviderRegistered;
            // ReSharper disable once PossibleNullReferenceException
            this.SubscribeToControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        /// <summary>
        /// Subscribes to locally-inhibited control controller attachment change events.
        /// </summary>
        /// <param name="controllerAttachment">
        /// Provides events relating to attachment of local IP addresses to underlying IP
        /// transport and detachment of last such address.
        /// </param>
        private void SubscribeToControllerAttachment(IReportsLocalControllerAttachment controllerAttachment)
        {
            controllerAttachment.AttachingFirstLocalController += this.OnAttachingFirstLocalController;
            controllerAttachment.DetachingLastLocalController += this.OnDetachingLastLocalController;
        }

        /// <summary>
        /// Modifies the local ownership state of an audio element if and only if it is appropriate to do so.
        /// </summary>
        /// <param name="deviceId">
        /// The device identifier of the device containing the audio element of interest.
        /// </param>
        /// <param name="ownershipState">
        /// The ownership state to be set if it is appropriate to do so.
        /// </param>
        /// <param name="eligibleOwnershipStates">
        /// The ownership states that are eligible for modification.
        /// </param>
        private void SetOwnershipStateIfAppropriate(Address deviceId, OwnershipState ownershipState, params OwnershipState[] eligibleOwnershipStates)
        {
            // The first inhibitor that objects stops the change outright, and the remaining checks
            // are not made. The set removes duplicate inhibitor instances, so order among them is
            // not defined.
            var inhibitor = this.inhibitors.FirstOrDefault(arguments => arguments.InhibitsAutomaticOwnership(deviceId, ownershipState));
            if (inhibitor != null)
            {
                if (AutomaticLocalOwnership.Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    AutomaticLocalOwnership.Tracer.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        this.FormatDeviceId(deviceId),
                        ownershipState,
                        inhibitor);
                }

                return;
            }

            // A device with no ownership context, or no local ownership parameter, is left alone
            // without any trace.
            var ownershipContext = this.ownershipContextLookup.GetOwnershipContext(deviceId);
            if (ownershipContext == null)
            {
                return;
            }

            // ReSharper disable once PossibleNullReferenceException
            var parameter = ownershipContext.LocalOwnershipStateParameter;
            if (parameter == null)
            {
                return;
            }

            // ReSharper disable once PossibleNullReferenceException
            if (!eligibleOwnershipStates.Contains(parameter.FormattedValue))
            {
                return;
            }

            AutomaticLocalOwnership.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Automatically setting local ownership state of {0} to {1}.", this.FormatDeviceId(deviceId), ownershipState);

            // This is a request, not a direct assignment, so the parameter's value may not reflect
            // the new state right away.
            parameter.RequestSet(ownershipState);
        }

        private string FormatDeviceId(Address deviceId)
        {
            return deviceId.ToDecoratedString(DecoratedStringFlags.HardwareId);
        }

        /// <summary>
        /// Acquire control of Dante audio elements locally associated with a Dante device. 
        /// </summary>
        /// <param name="deviceId">
        /// The Dante device identifier of the device whose audio elements of interest are to have
        /// their local ownership state modified if it is appropriate to do so.
        /// </param>
        private void AcquireLocalOwnership(Address deviceId)
        {
            // Only unowned or unknown elements are taken over; an overridden one is included only
            // when the server was loaded with the WithOwnershipOverride argument.
            var eligibleInitialOwnershipStates = new List<OwnershipState> { OwnershipState.NotOwned, OwnershipState.Unknown };

            if (Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride") == true)
            {
                eligibleInitialOwnershipStates.Add(OwnershipState.OwnedWithOverride);
            }

            this.SetOwnershipStateIfAppropriate(deviceId, OwnershipState.OwnedLocally, eligibleInitialOwnershipStates.ToArray());
        }

        /// <summary>
        /// Terminates control of Dante audio elements locally associated with a Dante device. 
        /// </summary>
        /// <param name="deviceId">
        /// The Dante device identifier of the device whose audio elements of interest are to have
        /// their local ownership state modified if it is appropriate to do so.
        /// </param>
        private void ReleaseLocalOwnership(Address deviceId)
        {
            // Only ownership that is held locally is released, so ownership held elsewhere stays
            // as it is when the last local controller goes.
            this.SetOwnershipStateIfAppropriate(deviceId, OwnershipState.NotOwned, OwnershipState.OwnedLocally);
        }

        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            this.AcquireLocalOwnership(e.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            this.ReleaseLocalOwnership(e.Id);
        }
    }
}
