/*
 * A static hub that forwards path and regularity notifications to every registered PathStack.
 * Stacks are added with AddCommand and never removed. BatchBuildEmulator, DeployCommand and
 * ReplacePage ignore their arguments and make each stack run RemoveResource, as does a path in-use
 * change on a tracked regularity. InsertEmulator asks each stack to run UncheckBitmap, or
 * HideTreeNode for one path. The boolean methods only test whether a regularity belongs to one of
 * PathStack's sets.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.AudioServer.PathLib.Path;

namespace AudioServer
{
    static class XmlFileDesigner
    {
        private static readonly List<PathStack> pathStacks;
        static XmlFileDesigner()
        {
            pathStacks = new List<PathStack>();

            // Subscribed once, when the class is first used and before any stack can be
            // registered; a change arriving before registration loops over an empty list.
            AnyPathInUseChanged += UpdateStub;
        }

        public static void AddCommand(PathStack pathStack)
        {
            // A list, so a stack added twice receives every notification twice.
            pathStacks.Add(pathStack);
        }

        public static bool CheckComponent(AssignerRegularity regularity)
        {
            // CheckComponent, CleanAspect, IsTrackedRegularity and DisposeStream all test
            // ViewControl; SortVector tests EditProject and DisposeGroup tests CloseReference.
            return PathStack.ViewControl.Contains(regularity);
        }

        public static bool CleanAspect(AssignerRegularity regularity)
        {
            return PathStack.ViewControl.Contains(regularity);
        }

        public static bool SortVector(AssignerRegularity regularity)
        {
            return PathStack.EditProject.Contains(regularity);
        }

        public static bool DisposeGroup(AssignerRegularity regularity)
        {
            return PathStack.CloseReference.Contains(regularity);
        }

        private static bool IsTrackedRegularity(AssignerRegularity regularity)
        {
            return PathStack.ViewControl.Contains(regularity);
        }

        public static bool DisposeStream(AssignerRegularity regularity)
        {
            return PathStack.ViewControl.Contains(regularity);
        }

        /// <summary>
        /// Updates all PathLive systems.
        /// </summary>
        public static void BatchBuildEmulator(AssignerRegularity regularity)
        {
            UpdateAll();
        }

        /// <summary>
        /// Updates all PathLive systems.
        /// </summary>
        public static void DeployCommand(AssignerRegularity regularity)
        {
            UpdateAll();
        }

        public static void ReplacePage(AssignerRegularity oldRegularity, AssignerRegularity newRegularity)
        {
            UpdateAll();
        }

        #region Event handlers

        public static void UpdateStub(object sender, InUseChangedEventArgs e)
        {
            // Changes on paths whose regularity is not in ViewControl are ignored.
            if (IsTrackedRegularity(e.Path.Regularity))
                UpdateAll();
        }

        #endregion

        #region Callbacks for hardware control

        public static void InsertEmulator()
        {
            NotifyAll();
        }

        public static void InsertEmulator(Path path)
        {
            NotifyAll(path);
        }

        #endregion

        #region Private

        private static void UpdateAll()
        {
            foreach (PathStack child in pathStacks)
                child.RemoveResource();
        }

        private static void NotifyAll()
        {
            foreach (PathStack child in pathStacks)
                child.UncheckBitmap();
        }

        private static void NotifyAll(Path path)
        {
            foreach (PathStack child in pathStacks)
                child.HideTreeNode(path);
        }

        #endregion
    }
}
