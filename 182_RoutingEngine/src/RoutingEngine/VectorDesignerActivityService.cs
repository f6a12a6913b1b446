/*
 * Destination-side address groups, built from the groups that the given validator's
 * ReduceEditorAndClonePane yields, enumerated once.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    
    
    internal sealed class VectorDesignerActivityService : BuilderStreamActivityService
    {
        
        public VectorDesignerActivityService(PluginLayoutActivityService validator, 
                    IEnumerable<Address> addresses) : 
                base(validator.ReduceEditorAndClonePane(addresses))
        {
        }
    }
}
