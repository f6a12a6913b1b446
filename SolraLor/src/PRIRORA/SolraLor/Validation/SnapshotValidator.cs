using System.Collections.Generic;

namespace PRIRORA.SolraLor.Validation
{
    /// <summary>
    /// Holds the validators that the domains of a snapshot are checked by.
    /// </summary>
    public sealed class SnapshotValidator
    {
        private readonly List<ISnapshotDomainValidator> domainValidators = new List<ISnapshotDomainValidator>();

        public void RegisterDomainValidator(ISnapshotDomainValidator validator)
        {
            lock (domainValidators)
                domainValidators.Add(validator);
        }
    }
}
