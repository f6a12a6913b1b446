/*
 * Event data carrying the regular whose displayed regulars changed, read through LoadPage by
 * AssemblyConverterServerLayout.
 */
using System;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    public class SolutionLoaderServerLayout : EventArgs
    {
        readonly AssignerRegularity regular;

        public SolutionLoaderServerLayout(AssignerRegularity regular)
        {
            this.regular = regular;
        }

        public AssignerRegularity LoadPage
        {
            get { return regular; }
        }
    }
}
