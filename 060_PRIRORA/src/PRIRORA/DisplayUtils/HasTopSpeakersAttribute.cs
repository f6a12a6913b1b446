using System;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    ///     Marks a channel mode as having top speakers
    /// </summary>
    [AttributeUsage( AttributeTargets.Field )]
    public sealed class HasTopSpeakersAttribute : Attribute
    {
        /// <summary>
        /// The default of true lets a bare [HasTopSpeakers] mark a field; passing false marks it
        /// explicitly as having none.
        /// </summary>
        public HasTopSpeakersAttribute( bool hasTopSpeakers = true )
        {
            HasTopSpeakers = hasTopSpeakers;
        }

        public bool HasTopSpeakers { get; }
    }
}
