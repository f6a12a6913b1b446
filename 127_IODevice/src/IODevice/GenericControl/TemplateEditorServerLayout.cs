/*
 * Keeps a ReferenceListServerLayout for the given assigner aspect in step with a source of
 * allocated indices. Each AllocatedIndicesChanged event passes the source's current
 * AllocatedIndices to FindConfig. The constructor does not push the indices present at creation,
 * so the collection first receives them on the first change event.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public class TemplateEditorServerLayout
    {
        private readonly ReferenceListServerLayout _deviceCollection;
        private readonly IReportsAllocatedIndices _reportsAllocatedIndices;

        public TemplateEditorServerLayout(AssignerRegularity assignerAspect, IReportsAllocatedIndices reportsAllocatedIndices)
        {
            _deviceCollection = new ReferenceListServerLayout(assignerAspect);
            _reportsAllocatedIndices = reportsAllocatedIndices;
            _reportsAllocatedIndices.AllocatedIndicesChanged += OnAllocatedIndicesChanged;
        }

        private void OnAllocatedIndicesChanged(object sender, EventArgs e)
        {
            // The indices are read from the source when the event fires, not taken from the event
            // args, so each call passes the complete current set.
            _deviceCollection.FindConfig(_reportsAllocatedIndices.AllocatedIndices);
        }
    }
}
