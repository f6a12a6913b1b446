using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
	/// <summary>
	/// Holds a fixed snapshot of domains and parameters subject to one ownership state parameter.
	/// </summary>
	public sealed class OwnershipContext :
		IOwnershipContext
	{
		private readonly IEnumerable<Domain> subjectDomains;
		private readonly LocalOwnershipStateDeviceParameter localOwnershipStateParameter;
		private readonly IEnumerable<DeviceParameter> parametersSubjectToOwnership;

		/// <summary>
		/// Initializes a new instance of the <see cref="OwnershipContext"/> class.
		/// </summary>
		/// <param name="subjectDomains">The collection of domains subject to the local IO device's ownership.</param>
		/// <param name="localOwnershipStateParameter">The local ownership state parameter.</param>
		/// <param name="parametersSubjectToOwnership">The parameters subject to ownership.</param>
		public OwnershipContext(
			IEnumerable<Domain> subjectDomains,
			LocalOwnershipStateDeviceParameter localOwnershipStateParameter,
			IEnumerable<DeviceParameter> parametersSubjectToOwnership)
		{
			// Asserts only; the ToArray calls below still throw if an argument is null.
			PriroraAssert.Assert(subjectDomains != null);
			PriroraAssert.Assert(localOwnershipStateParameter != null);
			PriroraAssert.Assert(parametersSubjectToOwnership != null);
			// Copied to arrays so later changes to the caller's sequences have no effect and
			// repeated enumeration is cheap.
			this.parametersSubjectToOwnership = parametersSubjectToOwnership.ToArray();
			this.localOwnershipStateParameter = localOwnershipStateParameter;
			this.subjectDomains = subjectDomains.ToArray();
		}

		/// <summary>
		/// True only for LocalHost; Unknown, Unowned and OtherHost all make subject parameters
		/// read-only.
		/// </summary>
		public bool LocalHostIsOwner => this.LocalOwnershipStateParameter.FormattedValue == OwnershipState.LocalHost;

		/// <summary>
		/// Gets the subject domains.
		/// </summary>
		/// <value>
		/// The subject domains.
		/// </value>
		public IEnumerable<Domain> SubjectDomains => this.subjectDomains;

		/// <summary>
		/// Gets the local ownership state parameter.
		/// </summary>
		/// <value>
		/// The local ownership state parameter.
		/// </value>
		public LocalOwnershipStateDeviceParameter LocalOwnershipStateParameter => this.localOwnershipStateParameter;

		/// <summary>
		/// Gets the parameters that must be subject to ownership.
		/// </summary>
		public IEnumerable<DeviceParameter> ParametersSubjectToOwnership => this.parametersSubjectToOwnership;
	}
}
