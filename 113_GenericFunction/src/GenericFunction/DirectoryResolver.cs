using System;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Attribute to mark converters that can be linked to a mega setting.
    /// </summary>
    /// <example>
    /// <c>[DirectoryResolver(false)]</c>
    /// Would mean that the decorated conversion algorithm cannot be used for mega settings
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class DirectoryResolver : Attribute
    {
        /// <summary>
        /// Constructor that initialises 
        ///   the instances IsActionLinkable property to the supplied value.
        /// </summary>
        /// <param name="actionLinkable">
        /// whether the instance can be linked to an action
        /// </param>
        public DirectoryResolver(bool actionLinkable = true)
        {
            // Defaults to true, so a bare attribute marks the class as linkable.
            IsActionLinkable = actionLinkable;
        }

        /// <summary>
        /// Gets a value indicating whether the instance can be linked to an action.
        /// </summary>
        /// <value><see langword="true" /> if the instance
        /// can be linked to an action; otherwise, <see langword="false" />.</value>
        public bool IsActionLinkable { get; set; }

        /// <summary>
        /// Indicates whether the specified instance can be linked to an action.
        /// </summary>
        /// <param name="grp">The instance instance.</param>
        /// <returns><see langword="true"/> if the type of the inatance can be linked to an action;
        /// otherwise, <see langword="false"/>.</returns>
        public static bool LoadMenuItem(object grp)
        {
            // Inherited attributes count too; with AllowMultiple false at most one is found, and a
            // class with none is not linkable.
            object[] attributes = grp.GetType().GetCustomAttributes(typeof(DirectoryResolver), true);
            return attributes.Length == 1 && ((DirectoryResolver)attributes[0]).IsActionLinkable;
        }
    }
}
