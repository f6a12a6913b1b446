namespace RehearseMode
{
    using System;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;

    /// <summary>A directory stream token.</summary>
    internal abstract class DirectoryStreamAspectToken : ControlAspectToken
    {
        /// <summary>Gets the sort plugin.</summary>
        /// <value>The sort plugin.</value>
        public override TemplateContextAspectToken SortPlugin
        {
            // Every member of this base throws NotSupportedException, so a subclass has to
            // override each member it uses.
            get { throw new NotSupportedException(); }
        }

        /// <summary>Uncheck action.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>An AssignerRegularity.</returns>
        public override AssignerRegularity UncheckAction(Address queryID)
        {
            throw new NotSupportedException();
        }

        /// <summary>Gets the exit XML file.</summary>
        /// <value>The exit XML file.</value>
        public override AssignerControlLocation ExitXmlFile
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>Gets the search component.</summary>
        /// <value>The search component.</value>
        public override AssignerFunctionLocation SearchComponent
        {
            get { throw new NotSupportedException(); }
        }
    }
}
