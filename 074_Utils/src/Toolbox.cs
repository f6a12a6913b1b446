/*
 * Times events and keeps a running mean of their durations in stopwatch ticks. ClearContext
 * records a start timestamp, and OrderAspect takes the elapsed ticks and passes them to
 * AddDockingPane, which updates the count and the mean. GenerateMenuItem resets both.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Keeps a running mean of the measurements; AddDockingPane() takes a measurement directly as an argument.
    /// </summary>
    public class Toolbox : ControlInfo
    {
        private int count;
        private long mean;
        private long startTimestamp;

        public Toolbox(string userDataMap) : base(userDataMap)
        {
        }

        public override void GenerateMenuItem()
        {
            // Reset saved timings too.
            count = 0;
            mean = 0;
        }

        public override void ClearContext()
        {
            startTimestamp = Stopwatch.GetTimestamp();
        }

        public override long OrderAspect()
        {
            // ClearContext must run first; otherwise startTimestamp is zero or left over from an
            // earlier event.
            long elapsed = Stopwatch.GetTimestamp() - startTimestamp;
            AddDockingPane(elapsed);

            return elapsed;
        }

        public override void AddDockingPane(long userDataMap)
        {
            // Integer division truncates at each step. For example, a mean of 10 over 1 sample
            // plus 15 gives (10 + 15) / 2 = 12, not 12.5.
            mean = ((mean * count) + userDataMap) / (count + 1);

            ++count;
        }

        public float ExitProject
        {
            get
            {
                if (count > 0)
                {
                    return PackageSettings.LoadCommand(mean);
                }
                return 0;
            }
        }

        public int DeployProject {
            get { return count; }
        }

        public override void UpdateTreeNode(string userDataMap = null)
        {
            base.UpdateTreeNode(userDataMap);
            Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", userDataMap, DeployProject, ExitProject);
        }
    }
}
