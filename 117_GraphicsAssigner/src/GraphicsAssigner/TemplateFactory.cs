/*
 * Keeps the focused fader path as a project-saved function and checks it against the overview
 * layer. DisconnectBitmap must be called first: it creates the FocusPathFunction, finds the
 * Overview connection and subscribes to its change event. On each overview change the last
 * displayed path is offered to ReplaceDeployment, and a result of -1 sends the no-path value to
 * displays. The nested function accepts path input, filters echoes and slave regularities, and
 * saves and loads the path through the project item interface.
 */
using System;

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.GraphicsAssignerLib;

using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Holds the focused fader path, stored with the project, and passes it on to the overview.
    /// </summary>
    public class TemplateFactory : Singleton<TemplateFactory>
    {
        private LineProvider overview;
        private FocusPathFunction focusPath;

        //
        // Sent when the overview cannot take the focused path.
        //
        private static readonly RegularityRegularValueEventArgs noPath = new RegularityRegularValueEventArgs(AssignerRegularity.Unknown, 0);

        public void DisconnectBitmap()
        {
            // Created here rather than in a constructor, so OnOverviewChanged depends on this
            // method having run.
            this.focusPath = new FocusPathFunction("FocusFaderPath");

            this.overview = (PRIRORA.UtilsLib.Singleton<CommandManager>.Instance.FindConnection("Overview") as LineProvider);

            this.overview.propStoreSet += new ProcessHelper(this.OnOverviewChanged);
        }

        private void OnOverviewChanged(int index, int value)
        {
            RegularityRegularValueEventArgs path
                = this.focusPath.LastDisplayedValue as RegularityRegularValueEventArgs;

            // No displayed path yet means there is nothing to check.
            if (path == null || this.overview == null)
            {
                return; // Nothing to do
            }

            // ReplaceDeployment is given index 0 with the path's regular and regularity; -1 means
            // the overview could not take it, so displays are told there is no path.
            if (this.overview.ReplaceDeployment(
                0,
                path.Regular,
                path.Regularity) == -1)
            {
                focusPath.SendToDisplays(noPath);
            }
        }

        private sealed class FocusPathFunction : PRIRORA.AssignerLib.AssignerFunction, IProjectItem
        {
            /// <summary>
            /// Written into each save; CheckValidDataVersion accepts data whose major version is at
            /// most this value.
            /// </summary>
            private const int DataMajor = 1;

            private const int DataMinor = 1;
            /// <summary>
            /// Set by accepted input and cleared by ClearUnsavedDataFlag; Load and Clear leave it
            /// unchanged.
            /// </summary>
            private bool dirty; // false - data same as saved, true - data is different.

            /// <summary>
            /// The base gets null as its initial value, and the function registers itself as a
            /// project item only when a project client exists.
            /// </summary>
            public FocusPathFunction(string name)
                : base(name, AssignerRegularity.RegularityFunction, 0, 0, DisplayAs.DisplayAs_FaderPath, null, InputValidity.SelectRegularity, OutputValidity.FreeAssignable, DisplayUnits.Absolute, LedColourType.Off, true)
            {
                if (PRIRORA.UtilsLib.Singleton<Project.TreeNodeManager>.Instance.Client != null)
                {
                    PRIRORA.UtilsLib.Singleton<Project.TreeNodeManager>.Instance.Client.AddProjectItem(this);
                }
            }

            private static readonly SeverityTraceSource trace = new SeverityTraceSource(@"FocusFaderPath", true);

            protected override void Input(ValueEventArgs e)
            {
                RegularityRegularValueEventArgs path
                    = e as RegularityRegularValueEventArgs;

                if (path == null) // Wrong type.
                {
                    return; // Nothing to do.
                }

                // Comparing with the last displayed value stops the function re-sending its own
                // output when it comes back as input, and keeps an unchanged path from marking the
                // project dirty.
                if (path.Equals(this.LastDisplayedValue))
                {
                    return; // No need to waste time passing on our own message.
                }

                // Paths of slave regularities never become the focused path.
                if (AssignerRegularityHelper.IsSlaveRegularity(path.Regularity))
                {
                    return; // Ignore.
                }

                this.SendToDisplays(path);

                this.dirty = true; // Means project data will need to get rewritten.
            }


            string IProjectItem.Name()
            {
                return "FocusFaderPath";
            }

            // File name of attachment.
            string IProjectItem.FileName()
            {
                return ((IProjectItem)this).Name();
            }

            int IProjectItem.DataMajorVersion()
            {
                return DataMajor;
            }

            int IProjectItem.DataMinorVersion()
            {
                return DataMinor;
            }

            // analogous to config file not written yet. 
            bool IProjectItem.UnsavedData()
            {
                return this.dirty;
            }

            void IProjectItem.ClearUnsavedDataFlag()
            {
                this.dirty = false;
            }

            void IProjectItem.Save(out byte[] data)
            {
                FocusFaderPathMemento pathMemento = new FocusFaderPathMemento();
                // A null path, whether never set or not a path value, is saved as it stands; Load
                // then treats it as not configured.
                pathMemento.Path = LastDisplayedValue as RegularityRegularValueEventArgs;
                // The unsaved flag is stored with the memento as it is at save time.
                ProjectItemMemento itemMemento = new ProjectItemMemento(pathMemento, ((IProjectItem)this).Name(), ((IProjectItem)this).FileName(), ((IProjectItem)this).DataMajorVersion(), ((IProjectItem)this).DataMinorVersion(), ((IProjectItem)this).UnsavedData());
                data = ((IProjectItem)this).SerializeData(itemMemento);
            }

            void IProjectItem.Load(byte[] data)
            {
                // Missing data only traces a warning and keeps the current path; a null or wrongly
                // typed memento throws instead.
                if (data == null)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "No project data for project item {0}", ((IProjectItem)this).Name());
                    return;
                }
                ProjectItemMemento itemMemento = ((IProjectItem)this).DeserializeData(data);
                if (itemMemento == null || itemMemento.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }
                FocusFaderPathMemento pathMemento = itemMemento.Memento as FocusFaderPathMemento;
                if (pathMemento == null)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(FocusFaderPathMemento)));
                }
                if (pathMemento.Path == null) // Not configured
                {
                    return; // ------- EXIT POINT ---------
                }
                // A loaded path goes straight to displays, bypassing Input's filters, and does not
                // set dirty.
                this.SendToDisplays(pathMemento.Path);
            }

            void IProjectItem.WaitForLoadCompletion()
            {
            }

            void IProjectItem.Clear()
            {
                // Clearing sends the Unknown path, the same value the outer class uses for no
                // path.
                SendToDisplays(new RegularityRegularValueEventArgs(AssignerRegularity.Unknown, 0));
            }

            byte[] IProjectItem.SerializeData(ProjectItemMemento memento)
            {
                Project.Editor editor = new Project.Editor();
                // Only FocusFaderPathMemento is listed as a known type, matching the list used by
                // DeserializeData.
                return editor.AttachFile(memento, new System.Collections.Generic.List<Type>
				{
					typeof(FocusFaderPathMemento)
				});
            }

            ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
            {
                // Example: data with major version 1 passes; version 2 fails the check and throws
                // InvalidDataException.
                if (!((IProjectItem)this).CheckValidDataVersion(data))
                {
                    throw new InvalidDataException("Bad data version for " + ((IProjectItem)this).Name());
                }
                Project.Editor editor = new Project.Editor();
                return editor.ReduceSelection(data, new System.Collections.Generic.List<Type>
				{
					typeof(FocusFaderPathMemento)
				});
            }

            bool IProjectItem.CheckValidDataVersion(byte[] data)
            {
                int majorVersion = ClientDataHeader.GetMajorVersion(data);
                return majorVersion <= ((IProjectItem)this).DataMajorVersion();
            }
        }
    }
}
