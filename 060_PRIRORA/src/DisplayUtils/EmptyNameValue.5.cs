/*
 * Provides an abstract base for name values whose long name, short name and format component are
 * each the empty string, for subclasses that carry no naming text.
 */
namespace PRIRORA.DisplayUtils {
    using PRIRORA.DisplayUtils;

    internal abstract class EmptyNameValue : IRepresentsNameValue {
        protected EmptyNameValue() {
        }

        public string LongName {
            get {
                return string.Empty;
            }
        }

        public string ShortName {
            get {
                return string.Empty;
            }
        }

        public string FormatComponent {
            get {
                return string.Empty;
            }
        }
    }
}
