using System;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    ///     Marks a channel mode as having side speakers
    /// </summary>
    [AttributeUsage( AttributeTargets.Field )]
    public sealed class HasSideSpeakersAttribute : Attribute
    {
        /// <summary>
        /// The default of true lets a bare [HasSideSpeakers] mark a field; passing false marks it
        /// explicitly as having none.
        /// </summary>
        public HasSideSpeakersAttribute( bool hasSideSpeakers = true )
        {
            HasSideSpeakers = hasSideSpeakers;
        }

        public bool HasSideSpeakers { get; }
    }
}
