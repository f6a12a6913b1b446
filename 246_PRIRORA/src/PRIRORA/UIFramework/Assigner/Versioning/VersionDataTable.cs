/*
 * A DataTable for one component type with nine columns: name, current, required and status text,
 * an update flag, connector, daisy-chain index and card numbers, and the component object itself.
 * The column names come from the base class. AddRow fills one row from a component and its
 * VersionData. GetComponentAtRow reads the stored component back from a row index, so a row picked
 * in a grid maps to its component.
 */
using PRIRORA.NetworkTypes;
using System.Data;
using System.ComponentModel;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// Makes the Visual Studio designer open this class as code rather than in the component
    /// designer.
    /// </summary>
    [DesignerCategory("Code")]
    public sealed class VersionDataTable<TVersionedComponent> : VersionDataTable
    {
        public VersionDataTable()
            : base()
        {
            this.Columns.Add(NameColumn, typeof(string));
            this.Columns.Add(CurrentColumn, typeof(string));
            this.Columns.Add(RequiredColumn, typeof(string));
            this.Columns.Add(StatusColumn, typeof(string));
            this.Columns.Add(UpdateColumn, typeof(bool));
            this.Columns.Add(ConnectorColumn, typeof(int));
            this.Columns.Add(DaisyChainIndexColumn, typeof(int));
            this.Columns.Add(CardColumn, typeof(int));
            this.Columns.Add(ComponentColumn, typeof(TVersionedComponent));
        }

        public void AddRow(TVersionedComponent component, VersionData versionData, bool updateAllowed = true)
        {
            DataRow newRow = this.NewRow();
            newRow[NameColumn] = versionData.Name;
            newRow[CurrentColumn] = versionData.CurrentVersion;
            newRow[RequiredColumn] = versionData.RequiredVersion;
            newRow[StatusColumn] = versionData.Status;
            // The flag is true only when an update is required and the caller allows it:
            // UpdateRequired true with updateAllowed false gives false, and UpdateRequired false
            // always gives false.
            newRow[UpdateColumn] = (versionData.UpdateRequired ? updateAllowed : false);
            newRow[ConnectorColumn] = versionData.Connector;
            newRow[DaisyChainIndexColumn] = versionData.DaisyChainIndex;
            newRow[CardColumn] = versionData.Card;
            newRow[ComponentColumn] = component;
            this.Rows.Add(newRow);
        }

        public TVersionedComponent GetComponentAtRow(int rowIndex)
        {
            DataRow row = this.GetRowAtIndex(rowIndex);
            // Returns the object AddRow stored for that row, cast back to the component type.
            return (TVersionedComponent)row[ComponentColumn];
        }
    }
}
