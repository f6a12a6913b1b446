/*
 * Holds timing and progress for one execution, plus a cancel request, and derives an elapsed tick
 * count from them. Callers set the start, end and percent values, and UnregisterEditor reads them
 * on each access.
 */
using System;
using System.Net.Sockets;

using System.Windows;

using NetworkConnectedClientManager;
using PRIRORA.ProjectLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UtilsLib;
using PRIRORA.Assigner;

namespace Project
{
    public class ReferenceSetRegistryTree
    {
        /// <summary>
        /// Constructs a new instance of ReferenceSetRegistryTree.
        /// </summary>
        public ReferenceSetRegistryTree()
        {}

        /// <summary>
        /// UnregisterEditor subtracts this from Environment.TickCount, so it must be on that same
        /// millisecond scale.
        /// </summary>
        public Int32 ExecutionStartTicks { get; set; }
        public Int32 ExecutionEndTicks { get; set; }
        public Int32 CompletionPercent { get; set; }

        public TextFileEventArgsRegistryTree CancelRequest { get; set; }

        public Int32 UnregisterEditor
        {
            get
            {
                // A start of zero means not started, and the result is then 0.
                if (ExecutionStartTicks != 0)
                {
                    // Example: start 1000, end 4500 and 100 percent give 3500; at 80 percent with
                    // TickCount 3000 the result is 2000, counting live.
                    if (CompletionPercent == 100 && ExecutionEndTicks != 0)
                    {
                        return ExecutionEndTicks - ExecutionStartTicks;
                    }
                    else
                    {
                        return Environment.TickCount - ExecutionStartTicks;
                    }
                }
                else
                {
                    return 0;
                }
            }
        }
    }
}
