using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace PRIRORA.GUIUtils
{
    /// <summary>
    /// Class to describe how content can be displayed
    /// </summary>
    public class Trigger : DependencyObject, IAttachedObject
    {
        #region  Member Variables


        private DependencyObject _AssociatedObject;
        #endregion
        
        #region  Methods
        

        /// <summary>
        /// Attaches to the specified object.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        public void Attach(DependencyObject dependencyObject)
        {
            // A trigger holds one host at a time; attaching again without detaching first throws.
            if (AssociatedObject != null)
            {
                throw new System.InvalidOperationException("Can not attach new object without first detaching the old");
            }
            // The host is stored before OnAttached runs, so overrides can use AssociatedObject.
            AssociatedObject = dependencyObject;
            OnAttached();
        }
        /// <summary>
        /// Detaches this instance from it's associated object.
        /// </summary>
        public void Detach()
        {
            // OnDetaching runs while AssociatedObject is still set, so overrides can unhook
            // handlers from it.
            OnDetaching();
            AssociatedObject = null;
        }
        
        /// <summary>
        /// Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>Override this to hook up functionality to the AssociatedObject.</remarks>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>Override this to unhook functionality from the AssociatedObject.</remarks>
        protected virtual void OnDetaching()
        {
        }

        #endregion
        #region  Properties
        /// <summary>
        /// Gets the object to which this <see cref="Trigger"/> is attached to.
        /// </summary>
        /// <returns>
        /// The associated <see cref="DependencyObject"/> 
        /// </returns>
        public DependencyObject AssociatedObject
        {
            get { return this._AssociatedObject; }
            private set { this._AssociatedObject = value; }
        }

        #endregion
    }
}
