/*
 * Holds one row per reported version entry, with text columns for name, versions and status, an
 * Update flag, three integer location specifiers and the owning component. AddRow copies a
 * VersionData into a new row. GetComponentAtRow and GetSpecifiersAtRow read values back by row
 * index through a shared bounds check, so a caller can map a selected row to its component and
 * location.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Data;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// The DesignerCategory("Code") attribute makes Visual Studio open the class in the code editor
    /// instead of a designer surface.
    /// </summary>
    [DesignerCategory("Code")]
    public sealed class VersionDataTable : ContextLayoutAspectToken
    {
        private const string NameColumn = "Name";
        private const string CurrentColumn = "Current";
        private const string RequiredColumn = "Required";
        private const string StatusColumn = "Status";
        private const string UpdateColumn = "Update";
        private const string ConnectorColumn = "Connector";
        private const string DaisyChainIndexColumn = "DaisyChainIndex";
        private const string CardColumn = "Card";
        private const string ComponentColumn = "Component";

        /// <summary>
        /// Columns are created once with fixed types. The casts in the read methods rely on
        /// Connector, DaisyChainIndex and Card being int and on Component holding a
        /// VersionedComponent.
        /// </summary>
        public VersionDataTable()
        {
            this.Columns.Add(NameColumn, typeof(string));
            this.Columns.Add(CurrentColumn, typeof(string));
            this.Columns.Add(RequiredColumn, typeof(string));
            this.Columns.Add(StatusColumn, typeof(string));
            this.Columns.Add(UpdateColumn, typeof(bool));
            this.Columns.Add(ConnectorColumn, typeof(int));
            this.Columns.Add(DaisyChainIndexColumn, typeof(int));
            this.Columns.Add(CardColumn, typeof(int));
            this.Columns.Add(ComponentColumn, typeof(VersionedComponent));
        }
        // Add a row to the table.
        public void AddRow(VersionedComponent component, VersionData versionData, bool updateAllowed = true)
        {
            var row = this.NewRow();

            row[NameColumn] = versionData.Name;
            row[CurrentColumn] = versionData.CurrentVersion;
            row[RequiredColumn] = versionData.RequiredVersion;
            row[StatusColumn] = versionData.Status;
            // The flag is true only when the data asks for an update and the caller permits it.
            // For example, UpdateRequired true with updateAllowed false gives false.
            row[UpdateColumn] = versionData.UpdateRequired && updateAllowed;
            row[ConnectorColumn] = versionData.Connector;
            row[DaisyChainIndexColumn] = versionData.DaisyChainIndex;
            row[CardColumn] = versionData.Card;
            row[ComponentColumn] = component;

            this.Rows.Add(row);
        }

        public VersionedComponent GetComponentAtRow(int rowIndex)
        {
            var row = this.GetRow(rowIndex);

            return (VersionedComponent)row[ComponentColumn];
        }

        /// <summary>
        /// Always returns true; an invalid index throws from GetRow instead of returning false.
        /// </summary>
        public bool GetSpecifiersAtRow(int rowIndex, out int connector, out int daisyChainIndex, out int card)
        {
            var row = this.GetRow(rowIndex);
            connector = (int)row[ConnectorColumn];
            daisyChainIndex = (int)row[DaisyChainIndexColumn];
            card = (int)row[CardColumn];

            return true;
        }

        private DataRow GetRow(int rowIndex)
        {
            // Valid indices run from 0 to Rows.Count - 1, so with an empty table every index
            // throws.
            if (rowIndex < 0 || rowIndex >= this.Rows.Count)
                throw new ArgumentOutOfRangeException();

            return this.Rows[rowIndex];
        }
    }
}
