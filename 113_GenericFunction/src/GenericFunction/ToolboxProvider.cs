/*
 * Contract with one EventHandler event, several argument-free operations and calls tying it to
 * QueueLayout, WindowStream, ViewSettings and RegistryContext; ViewSettings.OrderDisk receives a
 * ToolboxProvider, so the two refer to each other.
 */
using System;

namespace PRIRORA.GenericFunctionLib
{
    public interface ToolboxProvider
    {
        event EventHandler handlerSet;
        void GenerateStream();
        void RegisterSelection();
        void EditServer();
        void CheckConnection(QueueLayout queue, ToolbarStream toolbar,
                                WindowStream window);
        void DisposeVector(int index);
        void BatchBuildPackage();
        void ShowToolbox(double value);
        void JoinPage(ViewSettings view, RegistryContext registry);
        /// <summary>
        /// flag is passed by ref, so the implementation can change the caller's bool.
        /// </summary>
        void DeleteNetwork(ref bool flag, WindowStream window,
                            DialogProvider dialog);
        void JoinEmulator(WindowStream window, TextFile textFile, RegistryContext registry);
    }
}
