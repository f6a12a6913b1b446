using System.ComponentModel;
using System.Data;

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

        protected DataRow GetRowAtIndex(int rowIndex)
        {
            return Rows[rowIndex];
        }
    }
}
