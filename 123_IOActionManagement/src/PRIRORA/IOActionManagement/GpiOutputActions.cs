using System;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
	/// <summary>
	/// OutputAction host for event output actions
	/// </summary>
	class ProcessTable : OutputActionHost
    {
        #region Construction and Destruction
        /// <summary>
        /// Parameterless Constructor
        /// </summary>
        public ProcessTable() : base() { }
        #endregion

        #region Public Interface
        /// <summary>
        /// This action is not routable!
        /// </summary>
        public override bool IsRoutable { get { return false; } }

        /// <summary>
        /// Return true ONLY if actionSettings is a EventOutputActionEventArgs.
        /// </summary>
        /// <param name="actionSettings">All the settings.</param>
        /// <returns>Returns true if actionSettings is a EventOutputActionEventArgs.</returns>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Only plain event settings are accepted here.
            return (actionSettings is EventOutputActionEventArgs);
        }
        #endregion
        #region Outbound Signal Handling

        /// <summary>
        /// Unused!
        /// </summary>
        internal override RoutingEngine.IO.ITriggerSelriFen ViewConnection
        {
            // Always null, matching IsRoutable being false.
            get { return null; }
        }

        /// <summary>
        /// Event output actions produce no output on this host
        /// </summary>
        /// <param name="actionSettings">The action settings</param>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings) { }
        #endregion
    }

	/// <summary>
	/// Registry of output actions
	/// </summary>
	/// <typeparam name="TAction">Type of the registered output actions</typeparam>
	abstract class ProcessTree<TAction> : OptionsCollection<TAction> where TAction : OutputAction
	{
		#region Construction and Destruction
		/// <summary>
		/// Default constructor
		/// </summary>
		protected ProcessTree() : base()
		{}
		#endregion

	}

	/// <summary>
	/// Registry of event output actions
	/// </summary>
	/// <remarks>this class is a singleton</remarks>
	class AspectInfo : ProcessTree<EventOutputAction>
    {

	    #region Singleton
		private AspectInfo()
        {}
		static readonly Lazy<AspectInfo> _lazy =
	        new Lazy<AspectInfo>(CreateInstance);

        public static AspectInfo DetachContext => _lazy.Value;

        private static AspectInfo CreateInstance()
        {
            return new AspectInfo();
        }
        #endregion
    }
}
