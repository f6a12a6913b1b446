/*
 * Contract for building a SelectionConverter from an assigner regularity and processing block
 * type.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal interface ISelectionEditor
    {
        SelectionConverter Create(AssignerRegularity regularity, FunctionFactory.ProcessingBlockType blockType);
    }
}
