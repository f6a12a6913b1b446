/*
 * Receives input postings for a console-wide assigner and forwards each store or recall change to
 * the snapshot filter set through SetFilterToUpdate. Until that is called, each input is only
 * traced as an error. The function is fixed to regularity PerConsole, with regular and index 0,
 * and displays nothing.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.Snapshots
{
	/// <summary>
	/// Assigner function to update global filter from console patched to global filter.
	/// </summary>
	public class GlobalFilterDisplayAssignerFunction : AssignerFunction 
	{
		private ISnapshotFilter m_globalFilter;
	    private readonly SeverityTraceSource m_trace;

        #region constructors

		/// <summary>
		/// Construct described UI function.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="trace"></param>
		public GlobalFilterDisplayAssignerFunction(string name, SeverityTraceSource trace):
			base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsNothing)
		{
		    m_trace = trace;
		}

        #endregion

        #region accessors

        /// <summary>
        /// This replaces any previous target, and passing null makes every later input trace an
        /// error again.
        /// </summary>
        public void SetFilterToUpdate(ISnapshotFilter globalFilter)
        {
            m_globalFilter = globalFilter;
        }

        #endregion
        
        /// <summary>
        /// React to an input value posting. Inherited abstract method.
        /// </summary>
        /// <param name="e"></param>
		protected override void Input(ValueEventArgs e )
		{
		    if (m_globalFilter != null)
		    {
                // Dispatch compares exact runtime types, so a subclass of either event type is
                // treated as unknown. Regularity and section are read through the shared
                // SetGlobalFilterValueEventArgs type. With a GlobalFilter as the target, a null
                // Store or Recall value toggles the cell.
                if (e.GetType() == typeof(SetGlobalStoreValueEventArgs))
                {
                    m_globalFilter.SetRegularitySectionStore(((SetGlobalFilterValueEventArgs) e).Regularity,
                                                             ((SetGlobalFilterValueEventArgs) e).Section,
                                                             ((SetGlobalStoreValueEventArgs) e).Store);
                }
                else if (e.GetType() == typeof (SetGlobalRecallValueEventArgs))
                {
                    m_globalFilter.SetRegularitySectionRecall(((SetGlobalFilterValueEventArgs)e).Regularity,
                                                             ((SetGlobalFilterValueEventArgs)e).Section,
                                                             ((SetGlobalRecallValueEventArgs)e).Recall);
                }
                else
                {
                    m_trace.TraceEvent(TraceEventType.Error, 0, "Unknown command received: {0}", e);
                }
		    }
		    else
		    {
                m_trace.TraceEvent(TraceEventType.Error, 0, "No global filter set.");
            }
		}
	}
}
