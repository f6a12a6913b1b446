/*
 * Holds timing and progress values for a piece of work: start and end ticks, a completion
 * percentage and a BitmapList cancel request. OrderDisk derives the elapsed milliseconds from
 * them.
 */
using System;

namespace Project
{
        public class PaneSitePaneSite
        {
            private int executionStartTicks;
            private int executionEndTicks;
            private int completionPercent;
            private Project.BitmapList cancelRequest;

            public int ExecutionStartTicks
            {
                get
                {
                    return this.executionStartTicks;
                }
                set
                {
                    this.executionStartTicks = value;
                }
            }

            public int ExecutionEndTicks
            {
                get
                {
                    return this.executionEndTicks;
                }
                set
                {
                    this.executionEndTicks = value;
                }
            }
            public int CompletionPercent
            {
                get
                {
                    return this.completionPercent;
                }
                set
                {
                    this.completionPercent = value;
                }
            }

            public Project.BitmapList CancelRequest
            {
                get
                {
                    return this.cancelRequest;
                }
                set
                {
                    this.cancelRequest = value;
                }
            }

            /// <summary>
            /// A start of 0 means not started and gives 0. The fixed span is returned only when
            /// CompletionPercent is exactly 100 and an end tick is set; for example, start 1000 and
            /// end 3500 give 2500. Otherwise the time so far is measured against
            /// Environment.TickCount; for example, start 1000 at TickCount 2000 gives 1000.
            /// </summary>
            public int OrderDisk
            {
                get
                {
                    if (this.ExecutionStartTicks != 0)
                    {
                        if (this.CompletionPercent == 100 && this.ExecutionEndTicks != 0)
                        {
                            return this.ExecutionEndTicks - this.ExecutionStartTicks;
                        }

                        // In the default unchecked context, this int subtraction still gives the
                        // right span across one wraparound of TickCount.
                        return Environment.TickCount - this.ExecutionStartTicks;
                    }

                    return 0;
                }
            }
        }
    }
