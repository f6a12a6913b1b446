/*
 * An abstract IRepresentsNameValue whose long name, short name and format component each return an
 * empty string; its protected constructor means it is only created through derived types.
 */
namespace PRIRORA.DisplayUtils
{
    using PRIRORA.DisplayUtils.DisplayStrings;
    internal abstract class FileInvokerEditorSerializer : IRepresentsNameValue
    {
        protected FileInvokerEditorSerializer()
        {
        }

        public string LongName
        {
            get { return string.Empty; }
        }

        public string ShortName
        {
            get { return string.Empty; }
        }

        public string FormatComponent
        {
            get { return string.Empty; }
        }
    }
}
