/*
 * Pairs a domain name with display metadata and renders it as text by joining the name's visible
 * fields with single spaces, abbreviating each field when the metadata asks for it.
 */
using PRIRORA.SolraLor;
using System.Text;

namespace PRIRORA.ConsoleIO
{
    public class DomainDisplayName
    {
        private DomainName domainName;
        private DomainDisplayNameMetaData metaData;

        public DomainDisplayName(DomainName domainName, DomainDisplayNameMetaData metaData)
        {
            DomainName = domainName;
            MetaData = metaData;
        }

        public string DisplayDomainName()
        {
            var displayName = new StringBuilder();

            // Fields are visited by number from 1 up to the name's QualifiedTo field, in order;
            // e.g. with QualifiedTo at field 3 and field 1 hidden, the result is the text of
            // fields 2 and 3 joined by one space.
            for (int i = 1; i <= (int) DomainName.QualifiedTo; i++)
            {
                var field = (DomainField) i;
                if (MetaData.HiddenFields.Contains(field))
                {
                    continue;
                }

                // A separator goes in only once some text exists, so hidden leading fields leave
                // no stray spaces.
                if (displayName.Length > 0)
                {
                    displayName.Append(' ');
                }
                string fieldString = DomainName.GetDomainFieldAsString(field);
                if (MetaData.IsAbbreviated)
                {
                    fieldString = DomainNameDisplayModifier.TryAbbreviate(fieldString);
                }
                displayName.Append(fieldString);
            }

            return displayName.ToString();
        }

        public DomainName DomainName
        {
            get
            {
                return domainName;
            }
            set
            {
                domainName = value;
            }
        }

        public DomainDisplayNameMetaData MetaData
        {
            get
            {
                return metaData;
            }

            set
            {
                metaData = value;
            }
        }
    }
}
