using System;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
    internal static class SubjectStyleExtensions
    {
        /// <summary>
        /// Factory method for subject to domain mapper based on the style of given subjects
        /// </summary>
        /// <param name="style">Style of subjects to create mapper for</param>
        /// <param name="sessionContext">Session context the mapper works with</param>
        /// <returns>Specialized subject mapper</returns>
        public static SubjectsToDomainsMapper CreateMapper(this SubjectStyle style, ISessionContext sessionContext)
        {
            // None is rejected with an explicit message so an unset style is reported differently
            // from an unknown value.
            switch (style)
            {
                case SubjectStyle.NotSet:
                    throw new InvalidOperationException("Style of routing must be specified.");
                case SubjectStyle.Single:
                case SubjectStyle.Range:
                case SubjectStyle.Selection:
                    // The single-subject and range mappers are in no file: each subject of a
                    // single, a range or a selection converts on its own.
                    return new ArbitrarySubjectsToDomainsMapper(sessionContext);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
