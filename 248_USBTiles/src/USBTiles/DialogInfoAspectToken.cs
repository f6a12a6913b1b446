/*
 * Exposes five shared TemplateManagerAspectToken values as static read-only fields that callers
 * reference directly instead of creating their own.
 */
namespace USBTiles {
    static public partial class DialogInfoAspectToken {

        /// <summary>
        /// Being static readonly, each field can be assigned only during type initialization and
        /// stays fixed afterwards.
        /// </summary>
        public static readonly TemplateManagerAspectToken queryID;
        public static readonly TemplateManagerAspectToken activeFont;
        public static readonly TemplateManagerAspectToken sessionCache;
        public static readonly TemplateManagerAspectToken uriHandle;
        public static readonly TemplateManagerAspectToken pathCache;
    }
}
