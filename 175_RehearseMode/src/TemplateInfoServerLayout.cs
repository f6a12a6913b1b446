/*
 * Event data holding regulars: the constructor copies the input into an array, and LoadPage
 * returns a fresh shallow clone on every call, so callers cannot alter the stored array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    public class TemplateInfoServerLayout : EventArgs
    {
        readonly AssignerRegularity[] regulars;

        public TemplateInfoServerLayout(IEnumerable<AssignerRegularity> regulars)
        {
            this.regulars = regulars.ToArray();
        }

        public AssignerRegularity[] LoadPage
        {
            get { return (AssignerRegularity[])regulars.Clone(); }
        }
    }
}
