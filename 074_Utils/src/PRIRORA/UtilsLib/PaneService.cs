using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A pairing of an attribute instance and a member value, commonly used in Aspect Oriented Programming.
    /// 
    /// In this case the T0 represents the type of the attribute in this pairing.
    /// It is intended to avoid casting, and to allow functions employing transform and post-transform
    /// to have mutiple signatures to conditionally choose whether it is desirable to examine the attribute
    /// instances, the property values, or both.
    /// </summary>
    /// <typeparam name="T0">The type of the Attribute in this pairing.</typeparam>
    /// <typeparam name="T1">The type of the property in this pairing.</typeparam>
    public class PaneService<T0, T1> where T0 : Attribute
    {
        /// <summary>
        /// The attribute instance.
        /// </summary>
        public readonly T0 previousCaption;

        /// <summary>
        /// The property's value.
        /// </summary>
        public readonly T1 url;

        /// <summary>
        /// Both parts are stored as given, with no null check. The fields are readonly, so the
        /// pairing cannot change after construction.
        /// </summary>
        public PaneService(T0 attribute, T1 value)
        {
            this.previousCaption = attribute;
            this.url = value;
        }
    }
}
