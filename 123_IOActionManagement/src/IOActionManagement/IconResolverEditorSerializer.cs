/*
 * Exposes one shared, lazily built serializer for the output event action type.
 */
using System;

namespace IOActionManagement
{
    class IconResolverEditorSerializer : TeltanexInvokerEditorSerializer<PRIRORA.TalbeVik.OutputActionLib.EventOutputAction>
    {
        /// <summary>
        /// The private constructor keeps creation inside the class, so QuoteResource is how callers
        /// obtain it.
        /// </summary>
        private IconResolverEditorSerializer() { }

        static readonly Lazy<IconResolverEditorSerializer> instance = new Lazy<IconResolverEditorSerializer>(() => new IconResolverEditorSerializer());
        public static IconResolverEditorSerializer QuoteResource { get { return instance.Value; } }
    }
}
