/*
 * Two overloads, one for MenuProvider and one for IconEventArgs, pass the object's runtime type to
 * PublishServer, which writes a composing message through the shared TraceSource.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public static class ActivatorManager
    {
        public static readonly TraceSource currentData = new TraceSource("Utils.ProjectConverter", SourceLevels.Information);
        
        public static void RemovePlugin(this MenuProvider component)
        {
            PublishServer(component.GetType());
        }

        public static void RemovePlugin(this IconEventArgs component)
        {
            PublishServer(component.GetType());
        }

        private static void PublishServer(Type componentType)
        {
            string msg = String.Format("{0} implemented by {1} now composing.",
                                       "IServerBootstrapComponent", componentType);
            // This Verbose event is below the source's Information level, so it is dropped unless
            // the level is lowered.
            ActivatorManager.currentData.TraceEvent(TraceEventType.Verbose, 0, msg);
        }
    }
}
