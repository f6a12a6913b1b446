/*
 * Declares a paged table of rows mapped to slots and regularities, with try-style lookups of a
 * row's function and the selected slot, row assignment, and events for moved rows, refreshes and
 * page changes.
 */
namespace GraphicsAssigner
{
    public interface ISlotTable
    {
        bool TryGetRowFunction(int row, out int regular, out PRIRORA.NetworkTypes.AssignerRegularity regularity);

        int GetRowCount();

        bool TryGetSelectedSlot(out int slot, out PRIRORA.NetworkTypes.AssignerRegularity regularity);

        int AssignRow(int row, int slot, PRIRORA.NetworkTypes.AssignerRegularity regularity);

        int GetSelectedRow();

        event IndexPairHandler RowsMoved;

        event RefreshHandler Refreshed;
        event PageChangedHandler PageChanged;
    }
}
