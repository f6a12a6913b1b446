/*
 * Makes each cell of this template column show the row item's property named by the column header,
 * in both display and edit mode, so the template renders that value instead of the whole row item.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    /// <summary>
    /// Custom DataGridTemplateColumn to override the cell and editing properties to assign the
    /// binding information to the content property of the presenter
    /// </summary>
    public class CellDataGridTemplateColumn : DataGridTemplateColumn
    {
        public CellDataGridTemplateColumn() :
            base()
        {

        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            // The base builds the presenter from CellTemplate, and the cast expects a
            // ContentPresenter.
            ContentPresenter presenter = (ContentPresenter)base.GenerateElement(cell, dataItem);

            if (presenter != null)
            {
                // The header text is the binding path, so header "Voltage" binds Content to the
                // row's Voltage property, and a null header throws here.
                BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding(cell.Column.Header.ToString()));
            }
            return presenter;
        }
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            ContentPresenter presenter = (ContentPresenter)base.GenerateEditingElement(cell, dataItem);

            if (presenter != null)
            {
                // Edit mode uses the same header-named path as display.
                BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding(cell.Column.Header.ToString()));
            }
            return presenter;
        }
    }
}
