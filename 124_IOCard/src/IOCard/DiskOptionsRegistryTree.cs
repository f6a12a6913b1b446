using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice.Memory;


namespace PRIRORA.IOCard
{
    /// <summary>
    /// Defines the range of values that can exist within a ranged parameter.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not worth simplifying.")]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "This class does not own the IRangeable object.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1500:VariableNamesShouldNotMatchFieldNames", Justification = "Match names specified in UML.")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscore", Justification = "Match API exactly with existing code.")]
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "No other effective mechanism to terminate the ParameterChanges property.")]
    public class DiskOptionsRegistryTree : IDisposable
    {
        /// <summary>
        /// Limits are delegates so bounds are computed on every read rather than stored.
        /// </summary>
        private Func<double> lowerLimit;
        private Func<double> upperLimit;

        /// <summary>
        /// Initializes a new instance of the ParameterBounds class.
        /// </summary>
        public DiskOptionsRegistryTree()
        {
        }

      

      
        /// <summary>
        /// Gets or sets the lower limit.
        /// </summary>
        public Func<double> LowerLimit
        {
            get { return lowerLimit; }
            set { lowerLimit = value; }
        }    

        /// <summary>
        /// Gets or sets the upper limit.
        /// </summary>
        public Func<double> UpperLimit
        {
            get { return upperLimit; }
            set { upperLimit = value; }
        }


        /// <summary>
        /// Returns a string describing the specified value or range of values.
        /// </summary>
        /// <returns>A string describing the bounds.</returns>
        public override string ToString()
        {
            Func<double> lowerLimit = this.LowerLimit;
            Func<double> upperLimit = this.UpperLimit;

            // Either limit being null, as after Dispose, yields the detached text instead of
            // calling it.
            if (lowerLimit == null || upperLimit == null)
            {
                return "Detached range";
            }

            return string.Format(
                "{0} to {1}",
                lowerLimit(),
                upperLimit());
        }

        /// <summary>
        /// Finalizes an instance of the Bounds class.
        /// </summary>
        ~DiskOptionsRegistryTree()
        {
            this.DetachBookmark(false);
        }

        /// <summary>
        /// Terminates the event handlers.
        /// </summary>
        public void Dispose()
        {
            this.DetachBookmark(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Terminates the event handlers.
        /// </summary>
        /// <param name="disposing">Flag specifying whether or not to dispose of managed resources.</param>
        protected virtual void DetachBookmark(bool disposing)
        {
            // The finalizer passes false, so the limits are only cleared by an explicit Dispose.
            if (disposing)
            {
                this.LowerLimit = null;
                this.UpperLimit = null;
            }
        }
    }
}
