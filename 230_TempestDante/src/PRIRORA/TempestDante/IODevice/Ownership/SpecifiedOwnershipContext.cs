/*
 * Presents an ownership context made from three things: a state parameter, a fixed snapshot of
 * subject domains and a lookup from parameter ID to device parameter. The parameters subject to
 * ownership are the TParameterId enum entries that carry SubjectToOwnershipAttribute, each
 * resolved through the lookup. Dispose clears all three references. After that, SubjectDomains
 * yields an empty sequence and ParametersSubjectToOwnership throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// A generic implementation of ownership context.
	/// </summary>
	/// <typeparam name="TParameterId">The type of the parameter ID.</typeparam>
	public sealed class SpecifiedOwnershipContext<TParameterId>
		: IDisposable, IOwnershipContext
		where TParameterId : struct
	{
		/// <summary>
		/// Built once per TParameterId type; only entries whose attribute lookup returned non-null
		/// are kept.
		/// </summary>
		private static readonly HashSet<TParameterId> ownershipBehaviorApplicableIds =
			new HashSet<TParameterId>(AttributeHelpers.GetFromEnumEntries<TParameterId, SubjectToOwnershipAttribute>()
				.Where(keyValuePair => keyValuePair.Value != null).Select(keyValuePair => keyValuePair.Key));

		private Domain[] activeDomains;
		private Func<TParameterId, DeviceParameter> getParameter;
		private LocalOwnershipStateDeviceParameter stateParameter;

		public SpecifiedOwnershipContext(LocalOwnershipStateDeviceParameter stateParameter, IEnumerable<Domain> subjectDomains, Func<TParameterId, DeviceParameter> getParameter)
		{
			this.stateParameter = stateParameter;
			this.getParameter = getParameter;
			// Copied to an array so later changes to the caller's sequence do not alter the
			// subject domains.
			this.activeDomains = subjectDomains.ToArray();
		}

		public bool LocalHostIsOwner => this.LocalOwnershipStateParameter.FormattedValue == OwnershipState.LocalHost;

		public IEnumerable<Domain> SubjectDomains => this.activeDomains ?? Enumerable.Empty<Domain>();

		public LocalOwnershipStateDeviceParameter LocalOwnershipStateParameter => this.stateParameter;

		public IEnumerable<DeviceParameter> ParametersSubjectToOwnership
		{
			get
			{
				// A local copy keeps a concurrent Dispose from nulling the delegate between the
				// check and its use.
				Func<TParameterId, DeviceParameter> getParameter = this.getParameter;
				if (getParameter == null)
				{
					throw new ObjectDisposedException("OwnershipContext");
				}
				// The result is deferred, so getParameter runs for each ID every time the sequence
				// is enumerated.
				return ownershipBehaviorApplicableIds.Select(getParameter);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.activeDomains = null;
				this.getParameter = null;
				this.stateParameter = null;
			}
		}
	}
}
