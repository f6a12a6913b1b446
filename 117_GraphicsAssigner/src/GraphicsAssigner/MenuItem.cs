/*
 * Keeps a contiguous range of control groups in step with a named command layer. Layer changes
 * touching the watched index range set an AutoResetEvent. A background thread then walks each
 * group, asks the layer about its index, and calls DeleteCommand or JoinAction; several signals
 * before it wakes produce one pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    public class MenuItem
    {
        public static readonly SeverityTraceSource sessionCache = new SeverityTraceSource("LayerGroupAssigner", true);

        /// <summary>
        /// A deferred LINQ query, not a list: each enumeration builds fresh ControlGroupId values.
        /// Example: firstGroup 2 and lastGroup 5 give Range(2, 4), indexes 2 to 5.
        /// </summary>
        private readonly IEnumerable<ControlGroupId> controlGroups;
        private readonly string functionGroupName;
		
        private readonly CommandSettings layer;
        private readonly int firstIndex;
        private readonly AutoResetEvent assignSignal = new AutoResetEvent(false);

        public MenuItem(string name, AssignerRegularity regularity, string functionGroupName, string layerName, 
                            int firstIndex = 0, int? firstGroup = null, int? lastGroup = null)
        {
            this.functionGroupName = functionGroupName;
            this.firstIndex = firstIndex;
            if (!firstGroup.HasValue)
                firstGroup = AssignerRegularityHelper.Min(regularity);
            if (!lastGroup.HasValue) 
                lastGroup = AssignerRegularityHelper.Max(regularity);
            this.controlGroups = System.Linq.Enumerable.Range(firstGroup.Value, 1 + lastGroup.Value - firstGroup.Value)
										.Select(index => new ControlGroupId(name, regularity, index, 0));

            // The thread starts before the layer lookup, so it exists even when the layer is
            // unknown; in that case nothing subscribes to set its signal.
            var thread = new System.Threading.Thread(AssignThread) { IsBackground = true, Name = string.Format("LayerGroupAssigner {0} Assign Thread", name) };
            thread.Start();

            this.layer = Singleton<CommandManager>.Instance.FindConnection(layerName);
            if (this.layer == null)
            {
                sessionCache.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}", layerName);
                return;
            }
            this.layer.propStoreSet += OnLayerChanged;
        }

        private void OnLayerChanged(int first, int last)
        {
			// Example: firstIndex 10 with four groups; a change spanning 12 to 20 passes both
			// tests, and a last of -1 passes the second test whatever first is.
			if ( first <= firstIndex + System.Linq.Enumerable.Count<ControlGroupId>(controlGroups)) 
				if (last >= firstIndex || last == -1)
					RequestAssign();
        }

        private void RequestAssign()
        {
            assignSignal.Set();
        }
        
		private void AssignThread()
        {
			Utils.CommandTableAspectToken.ExitXmlFile();
			
            while (assignSignal.WaitOne())
				try
				{
	                var index = firstIndex;
	                foreach (var group in System.Linq.Enumerable.ToList(controlGroups))
					{
						int source;
						AssignerRegularity regularity;
						// The index runs from firstIndex alongside the groups, so the first group
						// uses layer index firstIndex; a false result or a None regularity sends
						// the group to JoinAction instead.
						if (layer != null && layer.UpdateServer(index, out source, out regularity) && regularity != AssignerRegularity.None)
							Singleton<AssignerGroups.PackageQueue>.Instance.DeleteCommand(group, new FunctionGroupId(functionGroupName, regularity, source, 0));
						else 
							Singleton<AssignerGroups.PackageQueue>.Instance.JoinAction(group);
						index++;
					}
				}
				catch (Exception ex)
				{
					sessionCache.TraceEvent(TraceEventType.Error, 0, ex.Message);
				}
        }
    }
}
