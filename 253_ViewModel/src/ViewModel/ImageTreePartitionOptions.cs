/*
 * Builds a path selection menu for each managed regularity from the path number map viewer, and
 * keeps those menus current when map or label events arrive. The constructor subscribes two
 * batchers, but no menu exists until CheckWindow or ProcessPlugin runs LoadFunction for each
 * regularity. LoadFunction stores each built menu in optionsCache. Label batches patch the cached
 * menus in place through RebuildStub, while map batches rebuild them whole. RemoveOutline gathers
 * the non-empty cached menus under one root, and timerDisposed fires after each applied batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.RalneRen.Platform;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.PathAssignmentMenu;
using PRIRORA.ViewModel.MenuLists;

namespace ViewModel
{
    internal class ImageTreePartitionOptions : FileAttributePartitionOptions
    {
        /// <summary>
        /// Regularities this instance manages, in the order RemoveOutline lists them; LoadFunction
        /// ignores any other regularity.
        /// </summary>
        private readonly AssignerRegularity[] parentLock;

        /// <summary>
        /// Latest menu per regularity, written by LoadFunction and read by RebuildStub and
        /// RemoveOutline; it stays empty until a first build.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, MenuListNode> optionsCache = new Dictionary<AssignerRegularity, MenuListNode>();

        public const int valuesPosition = 12;

        private const int firstPath = 500;

        public static readonly MenuListNode activeSession = new PathAssignmentMenuListNode(new PathAssignmentMenuItem("None", AssignerRegularity.None, 0, 0, ""));
        /// <summary>
        /// Trace source shared by both batchers and by the log lines of the two batch handlers.
        /// </summary>
        private static readonly SeverityTraceSource managerCollection = new SeverityTraceSource("PathAssignmentMenuBuilder");

        public ImageTreePartitionOptions(AssignerRegularity[] activeSession)
        {
            parentLock = activeSession;
            // Subscriptions start here, before any menu exists, so a label event that arrives
            // before CheckWindow finds nothing to patch, while a map event builds that
            // regularity's menu early.
            BatchBuildActivity();
            BatchBuildQueue();
        }

        public void CheckWindow()
        {
            // The label monitor is told about the managed regularities before any menu is built;
            // calling ProcessPlugin alone skips this step.
            PathLabelsMonitor.MonitorRegularities(parentLock);
            ProcessPlugin();
        }

        public void ProcessPlugin()
        {
            // Rebuilds every managed menu from current map data without raising timerDisposed.
            AssignerRegularity[] array = parentLock;
            foreach (AssignerRegularity tool in array)
            {
                LoadFunction(tool);
            }
        }

        private void CloseView(AssignerRegularity[] activeSession)
        {
            // Distinct collapses repeats, so a batch of [A, B, A] rebuilds A and B once each,
            // while the log still reports 3 changes.
            AssignerRegularity[] array = activeSession.Distinct().ToArray();
            // The guard skips building the AsString text when information tracing is off.
            if (managerCollection.Switch.ShouldTrace(TraceEventType.Information))
            {
                managerCollection.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path number map changes across regularities: {1}.", activeSession.Length, array.AsString());
            }
            AssignerRegularity[] array2 = array;
            foreach (AssignerRegularity activeSession2 in array2)
            {
                LoadFunction(activeSession2);
            }
            // One notification per batch, after all rebuilds, rather than one per regularity.
            DetachTemplate();
        }

        private void BatchBuildQueue()
        {
            string itemType = GetType().Name + ".PathNumberMapChange";
            // The batcher collects regularities and hands them to CloseView as an array; the
            // handler below captures it, so the event subscription keeps it reachable.
            Batcher<AssignerRegularity> activeSession = new Batcher<AssignerRegularity>(itemType, managerCollection, CloseView, 500);
            PathNumMapViewModel.Instance.MapChanged += delegate(object _, AssignerRegularityEventArgs s)
            {
                activeSession.AddData(s.Regularity);
            };
        }

        private void BatchBuildActivity()
        {
            string itemType = GetType().Name + ".PathLabelChange";
            // The same scheme for label events, except that whole event args are kept, so
            // ChangeAction knows both the regularity and the path.
            Batcher<PathSpecifierEventArgs> activeSession = new Batcher<PathSpecifierEventArgs>(itemType, managerCollection, ChangeAction, 500);
            PathLabelsMonitor.PathLabelChanged += delegate(object _, PathSpecifierEventArgs s)
            {
                activeSession.AddData(s);
            };
        }

        private void RebuildStub(AssignerRegularity activeSession, int parentLock)
        {
            // The label is passed on exactly as returned, even when null, unlike GeneratePath,
            // which falls back to the number.
            string activeSession2 = PathLabelsMonitor.GetPathLabel(activeSession, parentLock);
            // A regularity with no cached menu is skipped; its labels are read when LoadFunction
            // later builds it.
            if (optionsCache.TryGetValue(activeSession, out var value))
            {
                value.UpdatePathSelectContextDisplay(parentLock, activeSession2);
            }
        }

        private string GeneratePath(AssignerRegularity activeSession, int parentLock, int optionsCache)
        {
            // Example: with no label for regular path 9 shown as display 5, the text is "5",
            // formatted with the invariant culture so it doesn't vary by locale.
            return PathLabelsMonitor.GetPathLabel(activeSession, parentLock) ?? optionsCache.ToString(CultureInfo.InvariantCulture);
        }

        private void LoadFunction(AssignerRegularity activeSession)
        {
            if (!parentLock.Contains(activeSession))
            {
                return;
            }
            // A fresh node each time, so a rebuild replaces the old menu instead of adding to it.
            MenuListNode menuListNode = DisposeAssembly(activeSession.LongLabel());
            Dictionary<int, int> displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(activeSession);
            IReadOnlyList<int> visibleDisplayNumbers = PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(activeSession);
            int num = visibleDisplayNumbers.Count;
            // Display positions run from 1 to the visible list's size. Each visible display
            // number must be a key in the map, or indexing throws. Example: visible
            // [2,5,7] gives display 5 mapped to its regular path, labelled by that path or by "5".
            for (int activeSession2 = 1; activeSession2 <= num; activeSession2++)
            {
                int num2 = visibleDisplayNumbers[activeSession2 - 1];
                int num3 = displayToRegular[num2];
                // The item carries the regular path number; the display number is used only as
                // fallback text.
                PathAssignmentMenuItem args = new PathAssignmentMenuItem(GeneratePath(activeSession, num3, num2), activeSession, num3, 0, "");
                menuListNode.AddChild(new PathAssignmentMenuListNode(args));
            }
            // The cache holds the result of FragmentNodeItems, not menuListNode itself, split
            // using the visible display numbers and valuesPosition.
            optionsCache[activeSession] = menuListNode.FragmentNodeItems(visibleDisplayNumbers, valuesPosition);
        }

        public MenuListNode RemoveOutline()
        {
            // A new root is made on each call, holding menus in parentLock order; unbuilt or
            // childless menus are left out, so before any build the root is empty.
            MenuListNode menuListNode = DisposeAssembly("Path Select");
            AssignerRegularity[] array = parentLock;
            foreach (AssignerRegularity index in array)
            {
                if (optionsCache.TryGetValue(index, out var value) && value.ReadOnlyChildren.Count > 0)
                {
                    menuListNode.AddChild(value);
                }
            }
            return menuListNode;
        }

        private void ChangeAction(PathSpecifierEventArgs[] activeSession)
        {
            // Unlike CloseView, this logs without a level check and doesn't merge duplicates; each
            // event is applied in arrival order.
            managerCollection.TraceEvent(TraceEventType.Information, 0, "Handling {0} batched path label changes.", activeSession.Length);
            PathSpecifierEventArgs[] array = activeSession;
            foreach (PathSpecifierEventArgs pathSpecifierEventArgs in array)
            {
                RebuildStub(pathSpecifierEventArgs.Regularity, pathSpecifierEventArgs.Regular);
            }
            DetachTemplate();
        }

        /// <summary>
        /// Raised once after each batch of map or label changes; CheckWindow and ProcessPlugin
        /// don't raise it.
        /// </summary>
        public event EventHandler timerDisposed;

        private void DetachTemplate()
        {
            this.timerDisposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
