using System.ComponentModel;
using System.Data;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// The table of component versions that the version screens show: the names of its columns,
    /// which a table for one type of component adds, and its rows by index.
    /// </summary>
    [DesignerCategory("Code")]
    public abstract class VersionDataTable : DataTable
    {
        protected const string NameColumn = "Name";
        protected const string CurrentColumn = "Current";
        protected const string RequiredColumn = "Required";
        protected const string StatusColumn = "Status";
        protected const string UpdateColumn = "Update";
        protected const string ConnectorColumn = "Connector";
        protected const string DaisyChainIndexColumn = "DaisyChainIndex";
        protected const string CardColumn = "Card";
        protected const string ComponentColumn = "Component";

        /// <summary>
        /// Adds a row for a version of a component given as the table's component type, as a
        /// version cache that knows only this base adds it; the update flag is set only when the
        /// version asks for an update and the caller allows it.
        /// </summary>
        public void AddRow(object component, VersionData versionData, bool updateAllowed = true)
        {
            DataRow newRow = NewRow();
            newRow[NameColumn] = versionData.Name;
            newRow[CurrentColumn] = versionData.CurrentVersion;
            newRow[RequiredColumn] = versionData.RequiredVersion;
            newRow[StatusColumn] = versionData.Status;
            newRow[UpdateColumn] = versionData.UpdateRequired && updateAllowed;
            newRow[ConnectorColumn] = versionData.Connector;
            newRow[DaisyChainIndexColumn] = versionData.DaisyChainIndex;
            newRow[CardColumn] = versionData.Card;
            newRow[ComponentColumn] = component;
            Rows.Add(newRow);
        }

        protected DataRow GetRowAtIndex(int rowIndex)
        {
            return Rows[rowIndex];
        }

        /// <summary>
        /// The component (of the table's component type) whose version the specifier's row shows.
        /// </summary>
        public T GetComponent<T>(VersionedComponentSpecifier specifier)
        {
            return (T)specifier.Row[ComponentColumn];
        }

        /// <summary>
        /// The version data the specifier's row shows; false when the row is not one of this
        /// table's (a row of a table built before the cache changed).
        /// </summary>
        public bool TryGetVersionData(VersionedComponentSpecifier specifier, out VersionData versionData)
        {
            DataRow row = specifier.Row;
            if (row.Table != this || row.RowState == DataRowState.Detached)
            {
                versionData = null;
                return false;
            }

            versionData = new VersionData(row[NameColumn] as string, row[CurrentColumn] as string,
                row[RequiredColumn] as string, row[StatusColumn] as string, (bool)row[UpdateColumn],
                connector: (int)row[ConnectorColumn], daisyChainIndex: (int)row[DaisyChainIndexColumn],
                card: (int)row[CardColumn]);
            return true;
        }

        /// <summary>
        /// Whether the specifier's row offers an update: its version asks for one and the cache
        /// allows it (remote components only while their update input is valid).
        /// </summary>
        public bool IsUpdateAllowed(VersionedComponentSpecifier specifier)
        {
            return (bool)specifier.Row[UpdateColumn];
        }
    }
}
