/*
 * Base class for the IO configuration entry in a project. It implements IProjectItem explicitly
 * with a fixed name and file name, takes version numbers from subclasses, and leaves memento
 * content to the subclass's BuildMemento and ApplyMemento. Unsaved-data checks, flag resets and
 * clearing all run over the snapshotable global controllers reached through the MEF-imported
 * controller importer. Save, Load and Clear emit Start and Stop trace events, and the Stop event
 * is written even when the operation throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.StatusBarLib;
 
namespace PRIRORA.AudioServer.IO
{
	public abstract class ProjectItem : IProjectItem
	{
		[Import]
		GlobalController.Importer controllerImporter;
		public static readonly SeverityTraceSource Trace = new SeverityTraceSource("IO.ProjectItem");
		protected abstract int CurrentMajorVersion { get; }
		protected abstract int CurrentMinorVersion { get; }
		protected IEnumerable<GlobalController> Controllers
		{
			get
			{
				// The importer is cast to InitComponentImporter to reach Components; an importer
				// of any other type throws InvalidCastException here.
				IEnumerable<GlobalController> controllers = ((InitComponentImporter<GlobalController>)controllerImporter).Components;
				PriroraAssert.Assert(controllers != null);
 
				return controllers;
			}
		}
		protected abstract ProjectMemento BuildMemento();
		protected abstract void ApplyMemento(ProjectMemento memento);
		protected T GetController<T>() where T : GlobalController
		{
			// Returns the first controller of type T, or null when there is none.
			return Controllers.OfType<T>().FirstOrDefault();
		}
		public abstract bool IsOnMementoApplyingThread { get; }
		public abstract Type ProjectMementoType { get; }
		/// <summary>
		/// By default every controller implementing ISnapshotable. Overriding this changes which
		/// components UnsavedData, ClearUnsavedDataFlag and Clear work on.
		/// </summary>
		protected virtual IEnumerable<ISnapshotable> SnapshotableComponents
		{
			get
			{
				return Controllers.OfType<ISnapshotable>();
			}
		}
 
		#region IProjectItem Members
 
		string IProjectItem.Name()
		{
			return "IO Configuration";
		}
 
		string IProjectItem.FileName()
		{
			return "IOConfiguration";
		}
 
		int IProjectItem.DataMajorVersion()
		{
			return CurrentMajorVersion;
		}
 
		int IProjectItem.DataMinorVersion()
		{
			return CurrentMinorVersion;
		}
 
		bool IProjectItem.UnsavedData()
		{
			// With no components the result is false.
			bool unsavedData = SnapshotableComponents.Any(component => component.DataChanged);
			Trace.TraceEvent(TraceEventType.Information, 0, "UnsavedData returning {0}", unsavedData);
 
			return unsavedData;
		}
 
		void IProjectItem.Save(out ProjectItemMemento memento)
		{
			Trace.TraceEvent(TraceEventType.Start, 0, "Save");
 
			try
			{
				ProjectMemento projectMemento = BuildMemento();
				IProjectItem item = this;
 
				// The memento's unsaved flag comes from calling UnsavedData, so it reflects
				// component state at the moment of saving.
				memento = new ProjectItemMemento(projectMemento, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, 0, "Save");
			}
		}
 
		void IProjectItem.ClearUnsavedDataFlag()
		{
			Trace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag");
 
			foreach (ISnapshotable component in SnapshotableComponents)
			{
				component.ResetDataChanged();
			}
		}
 
		void IProjectItem.Load(ProjectItemMemento memento)
		{
			Trace.TraceEvent(TraceEventType.Start, 0, "Load");
 
			try
			{
				ProjectMemento projectMemento = (ProjectMemento)memento.Memento;
				// Browsing is invoked before the null check, so it runs even when the load then
				// fails.
				ServiceDiscoveryManager.Instance.BrowseInvoke();
				if (projectMemento == null)
				{
					// Propagates to the caller after the Stop trace, and ApplyMemento is not
					// called.
					throw new NullReferenceException("Memento is null.");
				}
				ApplyMemento(projectMemento);
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, 0, "Load");
			}
		}
 
		void IProjectItem.WaitForLoadCompletion()
		{
		}
 
		void IProjectItem.Clear()
		{
			Trace.TraceEvent(TraceEventType.Start, 0, "Clear");
 
			try
			{
				foreach (ISnapshotable component in SnapshotableComponents)
				{
					component.ClearSnapshotableData();
				}
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, 0, "Clear");
			}
		}
 
		void IProjectItem.SafeShutdown()
		{
		}
 
		void IProjectItem.WaitForSafeShutdownCompletion()
		{
		}
 
		#endregion
		public bool CheckValidDataVersion(int majorVersion)
		{
			// Accepts the current or any older major version: if the current version is 3,
			// versions 1 to 3 pass and 4 fails. The minor version is not compared.
			return majorVersion <= ((IProjectItem)this).DataMajorVersion();
		}
	}
 
}
