/*
 * Chooses the subjects-to-domains mapper for a subject style and passes the same session context
 * to each mapper. Undefined is rejected with InvalidOperationException, and any value not listed
 * throws ArgumentOutOfRangeException.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using System;

namespace RoutingEngine.ClientServices
{
	internal static class SubjectStyleExtensions
	{
		public static SubjectsToDomainsMapper CreateMapper(this SubjectStyle style, ISessionContext context)
		{
			switch (style)
			{
			case SubjectStyle.Undefined:
				throw new InvalidOperationException("Style of routing must be specified.");
			case SubjectStyle.Single:
				return new SingleSubjectToDomainsMapper(context);
			case SubjectStyle.Range:
				return new SubjectRangeToDomainsMapper(context);
			case SubjectStyle.Arbitrary:
				return new ArbitrarySubjectsToDomainsMapper(context);
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
