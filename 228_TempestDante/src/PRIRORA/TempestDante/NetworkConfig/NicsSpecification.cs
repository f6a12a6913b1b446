/*
 * Holds the primary and optional secondary interface names that the Dante API should use, and
 * turns them into the ordered list passed to it. A spec counts as valid only when a primary name
 * is present.
 */
using System.Collections.Generic;

namespace PRIRORA.TempestDante.NetworkConfig
{
    public sealed class NicsSpecification
    {
        public NicsSpecification()
        {
        }

        private string primaryInterfaceName;

        public string PrimaryInterfaceName
        {
            get { return primaryInterfaceName; }
            set { primaryInterfaceName = value; }
        }

        private string secondaryInterfaceName;

        public string SecondaryInterfaceName
        {
            get { return secondaryInterfaceName; }
            set { secondaryInterfaceName = value; }
        }

        public bool IsValid
        {
            get
            {
                // A secondary name alone does not make the spec valid.
                return !string.IsNullOrEmpty(PrimaryInterfaceName);
            }
        }

        public IEnumerable<string> InConMonManagerOrder
        {
            get
            {
                // Null names are skipped but empty strings are yielded. For example, primary "A"
                // with no secondary yields just "A".
                if (PrimaryInterfaceName != null)
                {
                    yield return PrimaryInterfaceName;
                }
                if (SecondaryInterfaceName != null)
                {
                    yield return SecondaryInterfaceName;
                }
            }
        }

        public override string ToString()
        {
            return IsValid ? $"NICS spec [primary: {PrimaryInterfaceName}][secondary: {SecondaryInterfaceName ?? "none"}]" : "Invalid NICs spec";
        }
    }
}
