/*
 * Display settings for a domain name: whether it is local, its sub-host, whether to abbreviate,
 * and the set of fields to hide.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.ConsoleIO
{
    public class DomainDisplayNameMetaData
    {
        private readonly bool isLocal;
        private readonly SubHostID subHostId;
        private readonly bool isAbbreviated;

        public DomainDisplayNameMetaData(bool isLocal, SubHostID subHostId, bool isAbbreviated = false)
        {
            this.isLocal = isLocal;
            this.subHostId = subHostId;
            this.isAbbreviated = isAbbreviated;
            // Starts with no hidden fields, so every field up to the name's qualification is
            // shown.
            HiddenFields = new HashSet<DomainField>();
        }

        public DomainDisplayNameMetaData(HashSet<DomainField> hiddenFields, bool isLocal, SubHostID subHostId, bool isAbbreviated = false)
        {
            // Copies the given set, so later changes to the caller's set don't affect this
            // instance; a null set throws ArgumentNullException.
            HiddenFields = new HashSet<DomainField>(hiddenFields);
            this.isLocal = isLocal;
            this.subHostId = subHostId;
            this.isAbbreviated = isAbbreviated;
        }

        public bool IsLocal { get { return isLocal; } }

        public SubHostID SubHostId { get { return subHostId; } }

        public bool IsAbbreviated { get { return isAbbreviated; } }

        public HashSet<DomainField> HiddenFields { get; private set; }
    }
}
