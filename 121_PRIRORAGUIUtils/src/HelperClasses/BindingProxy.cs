/*
 * A Freezable that holds one object in the Data dependency property. Because it is a Freezable, it
 * can sit in resources and take a bound Data value.
 */
using System.Windows;

namespace PRIRORA.GUIUtils.HelperClasses
{
    public class BindingProxy : Freezable
    {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable uses this override to create new instances, for example when it clones.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        #endregion

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

    }
}
