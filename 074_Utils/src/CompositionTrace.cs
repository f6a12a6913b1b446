/*
 * Both TraceComposing extensions reduce their argument to its runtime type and hand it to
 * TraceComposition, which formats one message and writes it as a Verbose event with id 0 to the
 * shared Source.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Extensions that trace the composition of bootstrap components.
    /// </summary>
    public static class CompositionTrace
    {
        public static readonly TraceSource Source = new TraceSource("Utils.BookmarkDictionary", SourceLevels.Information);
        /// <summary>
        /// Trace that a <see cref="IServerBootstrapResource"/> is now composing.
        /// </summary>
        public static void TraceComposing(this IServerBootstrapResource resource)
        {
            TraceComposition(resource.GetType());
        }

        public static void TraceComposing(this IServerBootstrapComponent component)
        {
            TraceComposition(component.GetType());
        }

        private static void TraceComposition(Type type)
        {
            // The interface label is fixed text, so a resource traced through the other overload
            // is reported under the same label.
            string e = string.Format("{0} implemented by {1} now composing.", 
                                        "IServerBootstrapComponent", 
                                        type);

            CompositionTrace.Source.TraceEvent(TraceEventType.Verbose, 0, e);
        }
    }
}
