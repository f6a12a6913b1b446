/*
 * Offers one shared instance for EventOutputAction conditions through SaveStore, because the
 * constructor is private.
 */
using System;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement {
    class ContextDesignerConditionInfo : AspectSiteConditionInfo<EventOutputAction> {
         ContextDesignerConditionInfo() {
        }
        /// <summary>
        /// Lazy in its default mode builds the instance once, on first read, even across threads.
        /// </summary>
        static readonly Lazy<ContextDesignerConditionInfo> optionsCollection =
            new Lazy<ContextDesignerConditionInfo>(() => new ContextDesignerConditionInfo());
        public static ContextDesignerConditionInfo SaveStore {
            get {
                return optionsCollection.Value;
            }
        }
    }
}
