using System;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
    /// <summary>
    /// View options for the control converter.
    /// </summary>
    internal abstract class ControlConverterViewOptions : Updater
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlConverterViewOptions"/> class.
        /// </summary>
        /// <param name="versionData">The version data.</param>
        protected ControlConverterViewOptions(VersionDataCache versionData)
            : base(versionData)
        {
        }

        
        /// <summary>
        /// Gets the type of the <see cref="Updater"/> associated with this widget.
        /// </summary>
        /// <value>
        /// The type of the versioned component.
        /// </value>
        /// <exception cref="System.NotSupportedException"><see cref="ControlConverterViewOptions"/> does not have a  Type.</exception>
        public override Type VersionedComponentType
        {
            // Reading this property always throws, so any code that asks an Updater for its
            // component type fails on this base unless a subclass overrides the getter.
            get { throw new NotSupportedException(); }
        }
    }
}
