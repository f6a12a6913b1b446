/*
 * A singleton that keeps one current DockingPaneScope for each regularity and regular pair and
 * keeps the assigner's "MasterFaderPath" function in step through pathControl. TestConfig creates
 * each path on first request, caches it and subscribes OnPathSelectChanged to its rootVersion
 * event. Selections coming back from the assigner arrive in OnDisplayChanged, and selections made
 * on a path arrive in OnPathSelectChanged and are sent out.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
	public class QueueLayout : Singleton<QueueLayout>
	{
		private readonly AutoEventAssignerControl pathControl;

		/// <summary>
		/// Paths are never removed, so each pair keeps one instance and one handler subscription.
		/// </summary>
		private readonly Dictionary<Tuple<AssignerRegularity, int>, DockingPaneScope> pathFunctions = new Dictionary<Tuple<AssignerRegularity, int>, DockingPaneScope>();

		private DockingPaneScope currentPath;

		public QueueLayout()
		{
			this.pathControl = new AutoEventAssignerControl("MasterFaderPathBlockCtrl", AssignerRegularity.Mapping, 0, 0);
			this.pathControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnDisplayChanged);
			this.pathControl.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnPrepareChanged);
			Assigner.TheAssigner.AssignByName(this.pathControl, "MasterFaderPath", AssignerRegularity.Database, 0, 0, AssignerFunctionLocation.Library);
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterFaderPathBlock", true);

		private void OnPrepareChanged(object sender, PrepareEventArgs e)
		{
			// A prepare event re-sends the current path, and nothing is sent while no path is
			// selected.
			if (this.currentPath != null)
			{
				this.pathControl.Send(new RegularityRegularValueEventArgs(this.currentPath.Regularity, this.currentPath.Regular), true);
			}
		}

		private void OnDisplayChanged(object sender, ValueEventArgs val)
		{
			RegularityRegularValueEventArgs regularValue = val as RegularityRegularValueEventArgs;
			if (regularValue == null)
			{
				return;
			}
			if (regularValue.Regularity == AssignerRegularity.None)
			{
				if (this.currentPath != null)
				{
					this.currentPath.AddDevice = false;
					this.currentPath = null;
				}
				return;
			}
			// With on true, TestConfig builds the path if it is missing and switches it on, so a
			// pair first seen here is created on the spot.
			DockingPaneScope path = this.TestConfig(regularValue.Regularity, regularValue.Regular, true);
			if (this.currentPath != path)
			{
				if (this.currentPath != null)
				{
					this.currentPath.AddDevice = false;
				}
				this.currentPath = path;
			}
		}

		private bool OnPathSelectChanged(DockingPaneScope path, bool selected)
		{
			// A deselect is answered with true but leaves currentPath and pathControl unchanged.
			if (selected)
			{
				if (this.currentPath != path)
				{
					if (this.currentPath != null)
					{
						this.currentPath.AddDevice = false;
					}
					this.currentPath = path;
				}
				this.pathControl.Send(new RegularityRegularValueEventArgs(path.Regularity, path.Regular), true);
			}
			return true;
		}

		public DockingPaneScope TestConfig(AssignerRegularity regularity, int regular, bool on = false)
		{
			Tuple<AssignerRegularity, int> key = new Tuple<AssignerRegularity, int>(regularity, regular);
			if (!this.pathFunctions.ContainsKey(key))
			{
				// The on argument sets a new path's starting state, and later calls with on true
				// switch an existing path on.
				DockingPaneScope path = new DockingPaneScope("MasterFaderPath()", regular, regularity, 0, on, true, 0);
				path.rootVersion += new DirectoryInvokerServerLayout(this.OnPathSelectChanged);
				this.pathFunctions.Add(key, path);
			}
			if (on)
			{
				this.pathFunctions[key].AddDevice = true;
			}
			return this.pathFunctions[key];
		}
	}
}
