/*
 * Exposes one lazily built instance of a method loader group typed to event output actions,
 * created on the first read of DeleteMemory.
 */
using System;

namespace IOActionManagement {
    class SymbolSiteGroupAttribute : MethodLoaderGroupAttribute<PRIRORA.TalbeVik.OutputActionLib.EventOutputAction> {
        /// <summary>
        /// The private constructor leaves the rootUri factory as the only creator outside this
        /// class.
        /// </summary>
        private SymbolSiteGroupAttribute() {
        }

        static readonly Lazy<SymbolSiteGroupAttribute> rootUri = new Lazy<SymbolSiteGroupAttribute>(() => new SymbolSiteGroupAttribute());

        public static SymbolSiteGroupAttribute DeleteMemory {
            get {
                return rootUri.Value;
            }
        }
    }
}
