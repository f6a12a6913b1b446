/*
 * Extension methods log, through one shared TraceSource, that an OutlineDictionary or PageSet
 * implementation is composing. Both overloads pass the component's runtime type to TraceComposing,
 * which writes one formatted Verbose event.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace PRIRORA.UtilsLib
{
    public static class DockingPaneInvoker
    {
        public static readonly TraceSource Tracer = new TraceSource(
            typeof(MemoryQueue).ToString(),
            SourceLevels.Information);

        public static void ChangeCondition(this OutlineDictionary component)
        {
            // A null component throws NullReferenceException here, because GetType is called on
            // it.
            TraceComposing(component.GetType());
        }

        public static void ChangeCondition(this PageSet component)
        {
            TraceComposing(component.GetType());
        }

        private static void TraceComposing(Type implementationType)
        {
            string message = string.Format(
                "{0} implemented by {1} now composing.",
                "IServerBootstrapComponent",
                implementationType);
            // The source was created at Information level, so this Verbose event is written only
            // if Tracer.Switch is set to a level that includes Verbose.
            Tracer.TraceEvent(TraceEventType.Verbose, 0, message);
        }
    }
}
