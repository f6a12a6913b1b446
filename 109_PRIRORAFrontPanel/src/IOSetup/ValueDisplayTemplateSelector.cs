/*
 * Chooses a DataTemplate for a displayed value by testing the item against two types in a fixed
 * order and fetching the template keyed by that type from the container's resources; unmatched
 * cases get a shared empty template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.FrontPanel.IOSetup
{
    internal sealed class ValueDisplayTemplateSelector : DataTemplateSelector
    {
        #region Member Variables
        /// <summary>
        /// One empty template shared by all selector instances; it renders nothing for null,
        /// unmatched or container-less items.
        /// </summary>
        private static readonly DataTemplate s_blankTemplate = new DataTemplate();

        #endregion Member Variables
        #region Construction

        public ValueDisplayTemplateSelector()
        {
        }

        #endregion Construction
        #region Static and Constant Methods

        public override DataTemplate SelectTemplate(Object item, DependencyObject container)
        {
            if (item == null)
            {
                return s_blankTemplate;
            }

            var element = container as FrameworkElement;

            if (element == null)
            {
                return s_blankTemplate;
            }

            // The interface is tried first, so an item that is also a NumberedDevice gets the
            // interface's template.
            var template = GetTemplateByType<IHasParameterValueDisplayString>(item, element);

            if (template != null)
            {
                return template;
            }

            template = GetTemplateByType<NumberedDevice>(item, element);

            if (template != null)
            {
                return template;
            }

            return s_blankTemplate;
        }

        private static DataTemplate GetTemplateByType<T>(Object item, FrameworkElement element)
            where T : class
        {
            // FindResource throws when no resource has this key, so null here only means the item
            // is not a T or the resource is not a DataTemplate.
            return (item as T) != null
                       ? element.FindResource(new DataTemplateKey(typeof (T))) as DataTemplate
                       : null;
        }

        #endregion Static and Constant Methods
    }
}
