/*
 * Watches a local controller attachment reporter and reacts to two of its events. When the first
 * local controller attaches, it tries to set a device's local ownership to LocalController, and
 * when the last one detaches, it tries to set it to NoOwner. Each attempt goes through
 * ProcessPageAndClearCommand, which lets any imported inhibitor veto the change, looks up the
 * device's ownership context and requests the new state only when the current one is in an allowed
 * list. Without a reporter the constructor subscribes to nothing, so none of this runs.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib.Composition;


namespace PRIRORA.TempestDante.IODevice
{

	/// <summary>
	/// Monitors local controller attachment and automatically sets or
	/// relinquishes local ownership of devices, unless inhibited.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ConnectionScopeBuilderType
		: IServerBootstrapComponent
	{
		readonly NetManager reasonSet;
		readonly ILooksUpOwnershipContext filterListAndlastSyncObject;
		readonly HashSet<IInhibitsAutomaticLocalOwnership> generatorIDAndlastSyncObject;

		[ImportingConstructor]
		ConnectionScopeBuilderType
		(
			NetManager parentName,
			[Import(AllowDefault = true)]
			IReportsLocalControllerAttachment lastSyncObject,
			[ImportMany]
			IEnumerable<IInhibitsAutomaticLocalOwnership> nextWrapper,
			ILooksUpOwnershipContext containerSet
		)
		{
			// With no reporter the fields stay unset, but no handler is ever attached, so the
			// methods that read them are never reached.
			if ((null) == lastSyncObject)
			{
				// Local controller attachment reporting is disabled.

				return;
			}

			// Copying into a HashSet drops duplicate inhibitor references.
			generatorIDAndlastSyncObject =
				new HashSet<IInhibitsAutomaticLocalOwnership>(nextWrapper);
			reasonSet = parentName;
			filterListAndlastSyncObject = containerSet;
			lastSyncObject.AttachingFirstLocalController +=
				AttachPathAndClearCommand;
			lastSyncObject.DetachingLastLocalController +=
				ProcessTeltanexAndClearCommand;
		}

		static readonly TraceSource propStoreInitialized =
			new SeverityTraceSource
			("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", true);

		void ProcessPageAndClearCommand(Address parentName,
			OwnershipState lastSyncObject, params OwnershipState[] nextWrapper)
		{
			ComponentTreeBuilderType f = new ComponentTreeBuilderType();
			f.parentName = parentName;
			f.lastSyncObject = lastSyncObject;

			{
				// The first inhibitor that returns true for this address and target state stops
				// the change; later inhibitors are not asked.
				var c = generatorIDAndlastSyncObject.FirstOrDefault(f.SearchDevice);
				if (null != c)
				{
					propStoreInitialized.TraceEvent(TraceEventType.Information, 0,
						"Inhibited from setting ownership state of {0} to {1} by {2}.",
						JoinMenuItemAndClearCommand(parentName), lastSyncObject, c);

					return;
				}
			}

			IOwnershipContext d =
				filterListAndlastSyncObject.GetOwnershipContext(parentName);

			// Devices without an ownership context or without an ownership parameter are skipped
			// silently.
			if (null == d)
			{
				return;
			}

			LocalOwnershipStateDeviceParameter e =
				d.LocalOwnershipStateParameter;

			if (null == e)
			{
				return;
			}

			// Only a current state in the allowed list is changed; for example, on detach the list
			// holds only LocalController, so a device in any other state is left unchanged.
			if (!nextWrapper.Contains(e.FormattedValue))
			{
				return;
			}

			SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information,
				0, "Automatically setting local ownership state of {0} to {1}.",
				JoinMenuItemAndClearCommand(parentName), lastSyncObject);

			e.RequestSet(lastSyncObject);
		}

		string JoinMenuItemAndClearCommand(Address parentName)
		{
			return parentName.ToDecoratedString(reasonSet,
				DecoratedStringFlags.KnownNames);
		}

		sealed class ComponentTreeBuilderType
		{
			public Address parentName;
			public OwnershipState lastSyncObject;

			public bool SearchDevice(IInhibitsAutomaticLocalOwnership parentName)
			{
				return parentName.InhibitsAutomaticOwnership(this.parentName, lastSyncObject);
			}
		}

		void SplitToolboxAndClearCommand(Address parentName)
		{
			Address e = parentName;
			OwnershipState f = OwnershipState.LocalController;
			// Attaching claims only devices whose current state is no owner or unknown.
			OwnershipState[] c = new OwnershipState[] {
				OwnershipState.NoOwner,
				OwnershipState.Unknown
			};
			ProcessPageAndClearCommand(e, f, c);
		}

		void PublishPackageAndClearCommand(Address parentName)
		{
			Address e = parentName;
			OwnershipState f = OwnershipState.NoOwner;
			OwnershipState[] c = new OwnershipState[] { OwnershipState.LocalController };
			ProcessPageAndClearCommand(e, f, c);
		}

		void AttachPathAndClearCommand(object parentName,
			IdEventArgs<Address> lastSyncObject)
		{
			SplitToolboxAndClearCommand(lastSyncObject.Id);
		}

		void ProcessTeltanexAndClearCommand(object parentName,
			IdEventArgs<Address> lastSyncObject)
		{
			PublishPackageAndClearCommand(lastSyncObject.Id);
		}
	}
}
