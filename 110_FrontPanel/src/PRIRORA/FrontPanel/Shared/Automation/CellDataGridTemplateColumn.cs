using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PRIRORA.FrontPanel.Shared.Automation
{
    /// <summary>
    /// Get the Data in a cell based on the content of the header and not a static Data type.
    /// This can be used if you have many content types that you wish to render out in a column.
    /// </summary>
    public class CellDataGridTemplateColumn : DataGridTemplateColumn
    {
        public CellDataGridTemplateColumn()
        {
        }

        /// <summary>
        /// The cell content is bound to the property whose path is the column header text, so one
        /// column type can show different row fields. Without a header the template's own content
        /// is left unchanged.
        /// </summary>
        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var presenter = base.GenerateElement(cell, dataItem) as ContentPresenter;
            if (presenter != null && cell.Column.Header != null)
            {
                BindingOperations.SetBinding(presenter,
                    ContentPresenter.ContentProperty,
                    new Binding(cell.Column.Header.ToString()));
            }

            return presenter;
        }

        /// <summary>
        /// Same header-to-path binding as the display element, so editing shows the same field.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            var presenter = base.GenerateEditingElement(cell, dataItem) as ContentPresenter;
            if (presenter != null && cell.Column.Header != null)
            {
                BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty,
                    new Binding(cell.Column.Header.ToString()));
            }

            return presenter;
        }
    }
}
