/*
 * Drives an on/off assigner function that allocates or releases one processing block type on a
 * path. Switch input of On, Off or Toggle becomes an activate flag, and UpdateNode applies it to
 * the path. When function quick links are enabled and the local change succeeded, the same change
 * is repeated on linked paths in display-number order, and failures are counted into one
 * status-bar warning. SortServer recomputes validity from the path format and reruns on format and
 * path-availability changes.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.PathLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UtilsLib;

    internal class ServerCollection
        : PRIRORA.AssignerLib.AssignerFunction
    {
        readonly PathFormatter containerHeader;
        readonly Path.ProcessingBlockType messageToken;
        readonly AddinScope idID;

        public ServerCollection(string assignerName, AssignerRegularity regularity, int blockInstance, int index,
                              PathFormatter templatePath, Path.ProcessingBlockType blockType,
                              AddinScope processDestination)
            : base(
            assignerName, regularity, blockInstance, index, DisplayAs.OnOff, null, InputValidity.Required,
            OutputValidity.Required, NumericDisplayStyle.Integer, LedColourType.Normal, true)
        {
            // make all the required connections
            AddLegends(CategorySet);

            containerHeader = templatePath;
            messageToken = blockType;
            idID = processDestination;

            // The scope is optional; without it, input validity does not depend on a component
            // count.
            if (idID != null)
            {
                idID.pathAvailable += ReplaceMethod;
            }

            containerHeader.FreeCommand.FormatChangedEvent += ToggleSymbol;

            // Both run at the end of construction, so validity and the LED reflect the path state
            // before any input arrives.
            SortServer();
            DeleteNetwork();
        }

        static readonly SeverityTraceSource lastHandler = new SeverityTraceSource("BlockActivateAssignerFunction");
        static readonly LedValueEventArgs containerLength = LedValueEventArgs.On;
        static readonly LedValueEventArgs nextWindow = LedValueEventArgs.Off;
        static readonly string[] CategorySet = { "Alloc", "Allocate", "Process Allocate" };

        void ReplaceMethod(object sender, EventArgs e)
        {
            SortServer();
        }

        void ToggleSymbol(FormatChangeType obj)
        {
            SortServer();
        }

        protected override void Input(ValueEventArgs e)
        {
            // Captured up front because the linked-path lookup needs the surface the input came
            // from.
            var surfaceId = (int)e.SurfaceId;

            var switchValueEventArgs = e as SwitchValueEventArgs;
            // Stays null for non-switch input or any other switch value, and the early return then
            // ignores it. For Toggle the flag is whatever ChangeConnection returns for this block
            // type.
            bool? activate = null;
            if (switchValueEventArgs != null)
            {
                if (switchValueEventArgs.SwitchValue == SwitchEventType.On)
                {
                    activate = true;
                }
                else if (switchValueEventArgs.SwitchValue == SwitchEventType.Off)
                {
                    activate = false;
                }
                else if (switchValueEventArgs.SwitchValue == SwitchEventType.Toggle)
                {
                    activate = containerHeader.ChangeConnection(messageToken);
                }
            }
            if (activate == null) return;

            var commandExecuted = UpdateNode(activate.Value);

            // Linked paths are touched only when quick links are on and the local change
            // succeeded, so a failed allocation is not spread.
            if (!Options.Options.HasFunctionQuickLinks) return;
            if (!commandExecuted) return;

            // Gathers the paths for this surface from each partition, removes duplicates, sorts
            // them by displayed path number, resolves each one and drops those that resolve to
            // null.
            IEnumerable<PathFormatter> paths
                = Singleton<DialogTree>.Instance.SortPartition
                              .SelectMany(d => d.ReduceOptions(surfaceId, containerHeader.FreeCommand))
                              .Distinct()
                              .OrderBy( p => PathNumMapViewer.TheViewer.GetDisplayNumber(p.Regularity, p.Regular))
                              .Select( q => StubService.DisconnectPackage.ChangeVector(q.Regularity, q.Regular))
                              .Where( r => r != null);

            // Missing linked functions are logged but not counted. Only a failed UpdateNode adds
            // to the count; two failures, for example, produce a message ending "for 2 Paths".
            int failureCount = 0;
            foreach (var path in paths)
            {
                var serverCollection = path.RegisterWindow(messageToken);
                if (serverCollection == null)
                {
                    lastHandler.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                                 "failed to find linked activate function for block type {0}", messageToken);
                }
                else
                {
                    var success = serverCollection.UpdateNode(activate.Value);

                    if (!success)
                    {
                        ++failureCount;
                    }
                }
            }

            if (failureCount > 0)
            {
                PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs
                                                       (String.Format("Failed to allocate {0} processing for {1} Path{2}",
                                                                      messageToken.ToDescription(), failureCount,
                                                                      failureCount > 1 ? "s" : String.Empty)));
            }
        }

        bool UpdateNode(bool lastEvaluation)
        {
            // Activation returns whatever IncreaseAssistant reports, so it can fail. Deactivation
            // calls FormatProject and is always treated as success.
            bool changeState;
            if (lastEvaluation)
            {
                changeState = containerHeader.IncreaseAssistant(messageToken);
            }
            else
            {
                containerHeader.FormatProject(messageToken);
                changeState = true;
            }
            return changeState;
        }

        public void SortServer()
        {
            Format format = containerHeader.EnableConfig();
            bool inputValidate;
            bool outputValidate;

            if (format == null)
            {
                inputValidate = false;
                outputValidate = false;
            }
            else
            {
                outputValidate = true;

                // With a format, output is always required. Input is also required unless there is
                // a scope, PrintXmlFile is set and the block is connected; in that case
                // CloseAssistant must reach the format's component count. For example, 1 against a
                // 2-component format marks input as not connected.
                if (idID == null)
                {
                    inputValidate = true;
                }
                else if (!containerHeader.PrintXmlFile)
                {
                    inputValidate = true;
                }
                else if (containerHeader.ChangeConnection(messageToken))
                {
                    inputValidate = idID.CloseAssistant() >= format.NumComponents;
                }
                else
                {
                    inputValidate = true;
                }
            }

            SetInputValidity(inputValidate ? InputValidity.Required : InputValidity.NotConnected, true);

            SetOutputValidity(outputValidate ? OutputValidity.Required : OutputValidity.NotConnected, true);
        }

        public void DeleteNetwork()
        {
            bool newState = containerHeader.ChangeConnection(messageToken);
            SendToDisplays(newState ? nextWindow : containerLength);
        }
    }
}
