namespace RoutingEngine.ClientServices
{
    using System;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.Routing.Remote;

    /// <summary>
    /// This class contains subject style extensions.
    /// </summary>
    internal static class SubjectStyleExtensions
    {
        /// <summary>
        /// Returns a subjects to domains mapper for this style.
        /// </summary>
        /// <param name="style">A subject style.</param>
        /// <param name="context">A session context.</param>
        /// <returns>A subjects to domains mapper instance.</returns>
        public static SubjectsToDomainsMapper CreateMapper(this SubjectStyle style, ISessionContext context)
        {
            switch (style)
            {
                // An unspecified style is rejected explicitly, with a clearer message than the
                // default case.
                case SubjectStyle.Unspecified:
                    throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.Simple:
                    return new SingleSubjectToDomainsMapper(context);
                case SubjectStyle.Ranging:
                    return new SubjectRangeToDomainsMapper(context);
                case SubjectStyle.Arbitrary:
                    return new ArbitrarySubjectsToDomainsMapper(context);
                // Any enum value outside the four handled names ends up here.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
