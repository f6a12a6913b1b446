using JetBrains.Profiler.Api;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.TalbeVik.Profiling
{
    /// <summary>
    /// Provides an interface for using the dotTrace profiler.
    /// </summary>
    public static class DotTraceProfiling
    {
        private static bool isProfiling;

        /// <summary>
        /// Indicates whether the profiler is currently profiling.
        /// </summary>
        public static bool IsProfiling { get => isProfiling; private set => isProfiling = value; }

        /// <summary>
        /// Indicates whether the profiler is both attached and profiling is enabled.
        /// </summary>
        public static bool IsReady => MeasureProfiler.GetFeatures().HasFlag(MeasureFeatures.Ready);

        /// <summary>
        /// Adds commands to the command interpreter.
        /// </summary>
        public static void AddCommands()
        {
            var cmdLevel = new CmdLevel("DotTraceProfiling", "Commands to control the JetBrains dotTrace profiler.");
            cmdLevel.AddCmd(new Cmd("IsProfiling", "Prints whether the profiler is profiling.", () =>
                Console.WriteLine("Profiler is " + (IsProfiling ? "" : "not ") + "profiling.")));

            cmdLevel.AddCmd(new Cmd("IsReady", "Prints whether the profiler is ready.", () =>
                Console.WriteLine("Profiler is " + (IsReady ? "" : "not ") + "ready.")));

            cmdLevel.AddCmd(new Cmd("Start", "Starts profiling.", () =>
            {
                if (Start())
                {
                    Console.WriteLine("Profiling started.");
                }
                else
                {
                    Console.WriteLine("Profiling not started!");
                    Console.WriteLine("Profiler is " + (IsProfiling ? "" : "not ") + "profiling.");
                    Console.WriteLine("Profiler is " + (IsReady ? "" : "not ") + "ready.");
                }
            }));

            cmdLevel.AddCmd(new Cmd("StopAndSave", "Stops profiling and save data.", () =>
            {
                StopAndSave();
                Console.WriteLine("Stopped profiling and saved data.");
            }));

            cmdLevel.AddCmd(new Cmd("StopAndDrop", "Stops profiling and drop data.", () =>
            {
                StopAndDrop();
                Console.WriteLine("Stopped profiling and dropped data.");
            }));

            cmdLevel.AddCmd(new Cmd("Detach", "Detaches the profiler.", () =>
            {
                Detach();
                // The message is inverted from the Ready flag. Detach is reported as successful
                // when the profiler is no longer Ready.
                Console.WriteLine("Profiler is " + (IsReady ? "not " : "") + "detached.");
            }));

            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        // ReSharper disable once UnusedMember.Global
        /// <summary>
        /// Finalizes profiling if necessary and detaches the profiler.
        /// </summary>
        public static void Shutdown()
        {
            // Data still being collected is saved rather than discarded before the profiler
            // detaches.
            if (IsProfiling)
                StopAndSave();
            Detach();
        }

        /// <returns>true if the profiler is ready and is now profiling, false otherwise.</returns>
        public static bool Start()
        {
            // Without an attached and enabled profiler, nothing is started and false is returned.
            if (!IsReady)
                return false;

            // Calling Start while already profiling succeeds without restarting collection.
            if (IsProfiling)
                return true;

            MeasureProfiler.StartCollectingData();
            IsProfiling = true;
            return true;
        }

        /// <summary>
        /// Indicates that profiling is finished and that captured data should be saved.
        /// </summary>
        public static void StopAndSave()
        {
            if (!IsProfiling)
                return;

            // The flag is cleared before SaveData, so if SaveData throws, the flag still reads as
            // not profiling.
            IsProfiling = false;
            MeasureProfiler.SaveData();
        }

        /// <summary>
        /// Indicates that profiling is finished and that captured data should be discarded.
        /// </summary>
        public static void StopAndDrop()
        {
            if (!IsProfiling)
                return;

            IsProfiling = false;
            MeasureProfiler.DropData();
        }

        /// <summary>
        /// Detaches the profiler.
        /// </summary>
        public static void Detach()
        {
            // Detach is only called when the profiler reports support for it. Otherwise this does
            // nothing.
            if (MeasureProfiler.GetFeatures().HasFlag(MeasureFeatures.Detach))
                MeasureProfiler.Detach();
        }
    }
}
