namespace RehearseMode
{
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;

    /// <summary>A control token.</summary>
    public abstract class ControlAspectToken
    {
        /// <summary>Gets the sort plugin.</summary>
        /// <value>The sort plugin.</value>
        public abstract TemplateContextAspectToken SortPlugin { get; }

        /// <summary>Uncheck action.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>An AssignerRegularity.</returns>
        public abstract AssignerRegularity UncheckAction(Address queryID);

        /// <summary>Gets the exit XML file.</summary>
        /// <value>The exit XML file.</value>
        public abstract AssignerControlLocation ExitXmlFile { get; }

        /// <summary>Gets the search component.</summary>
        /// <value>The search component.</value>
        public abstract AssignerFunctionLocation SearchComponent { get; }
    }
}
