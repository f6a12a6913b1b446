using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Validation;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.TempestDante.Validation
{
	/// <summary> 
	/// Validates a <see cref="Host"/>'s Dante configuration.
	/// </summary>
	public class DanteHostValidator : ISnapshotDomainValidator
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(DanteHostValidator), System.Diagnostics.SourceLevels.Information);
		private readonly Dictionary<Classification, IDanteDeviceHostValidator> validators = new Dictionary<Classification, IDanteDeviceHostValidator>();
		
		public DanteHostValidator()
		{
			// Each instance registers itself, so every new validator takes part in snapshot
			// validation.
			CoreComponentsImporter.SnapshotValidator.RegisterDomainValidator(this);
		}

		/// <summary>
		/// Registers an implementation of <see cref="IDanteDeviceHostValidator"/> that should be used to validate a matching <see cref="Host"/>.
		/// </summary>
		/// <param name="classification">The implementation will be use to validate <see cref="Host"/>'s signed against the specified classification.</param>
		/// <param name="deviceHostValidator">The implementation to use to validate <see cref="Host"/>'s signed against the specified classification.</param>
		public void RegisterDanteDeviceHostValidator(Classification classification, IDanteDeviceHostValidator deviceHostValidator)
		{
			lock (validators)
			{
				// The first registration for a classification wins; later duplicates are logged
				// and ignored.
				if (validators.ContainsKey(classification))
				{
					((System.Diagnostics.TraceSource)traceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"Trying to register duplicate validator for classification: {classification}.");
					return;
				}

				validators.Add(classification, deviceHostValidator);
			}
		}

		/// <summary>
		/// Validates a <see cref="Domain"/> using an instance of <see cref="IDanteDeviceHostValidator"/> whose
		/// classification matches the <see cref="Host"/>'s classification.
		/// </summary>
		/// <param name="domain">The <see cref="Domain"/> to validate. Should be a <see cref="Host"/>, but may be cast to <see cref="Domain"/> himself.</param>
		/// <returns>True iff <see cref="Host"/> is valid.</returns>
		public bool TryValidateDomain(Domain domain)
		{
			IDanteDeviceHostValidator validator = null;

			Host danteHost = domain as Host;
			
			lock (validators)
			{
				// Domains that are not a Host get no validator and so always pass.
				if (danteHost != null)
				{
					// Look up by Classification.
					if (!validators.TryGetValue(danteHost.Classification, out validator))
					{
						// Fall back to a default validator, if registered.
						validators.TryGetValue(Classification.None, out validator);
					}
				}
			}

			// The lookup holds the lock, but validation runs after it is released, so a slow
			// validator does not block registration. A Host with neither a matching validator nor
			// a Classification.None fallback passes.
			if (validator != null && !validator.TryValidateHost(danteHost))
			{
				return false;
			}

			return true;
		}
	}
}
