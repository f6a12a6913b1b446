/*
 * Extension methods that turn Subject-keyed pairs, each holding a BitmapListBuilderType sequence,
 * into SubjectAndQueryResults objects, each built from the key, an array of the value's items and
 * the value's FormatServerAndClearCommand. CheckAction converts each pair on its own, while
 * DetachMethod pairs two sequences by Subject and keeps only the items that the first one has and
 * the second lacks.
 */
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using System.Collections.Generic;
using System.Linq;

namespace RoutingEngine.ClientServices {
    internal static class AddinLayoutBuilderType {
        public static IEnumerable<SubjectAndQueryResults> CheckAction( this IEnumerable<KeyValuePair<Subject, BitmapListBuilderType>> source ) {
            return source.Select<KeyValuePair<Subject, BitmapListBuilderType>, SubjectAndQueryResults>( ToSubjectAndQueryResults );
        }

        public static IEnumerable<SubjectAndQueryResults> DetachMethod( this IEnumerable<KeyValuePair<Subject, BitmapListBuilderType>> source, IEnumerable<KeyValuePair<Subject, BitmapListBuilderType>> other ) {
            // Join is an inner join, so a Subject found in only one of the two sequences gives no
            // result, and a Subject repeated on both sides gives one result per matching pair.
            return source.Join( other, GetOuterKey, GetInnerKey, ToDifference );
        }

        private static SubjectAndQueryResults ToSubjectAndQueryResults( KeyValuePair<Subject, BitmapListBuilderType> pair ) {
            return new SubjectAndQueryResults( pair.Key, pair.Value.ToArray(), pair.Value.FormatServerAndClearCommand );
        }

        private static Subject GetOuterKey( KeyValuePair<Subject, BitmapListBuilderType> pair ) {
            return pair.Key;
        }

        private static Subject GetInnerKey( KeyValuePair<Subject, BitmapListBuilderType> pair ) {
            return pair.Key;
        }

        private static SubjectAndQueryResults ToDifference( KeyValuePair<Subject, BitmapListBuilderType> pair, KeyValuePair<Subject, BitmapListBuilderType> otherPair ) {
            // Except also drops duplicate items, and the third argument comes from otherPair
            // rather than from pair.
            return new SubjectAndQueryResults( pair.Key, pair.Value.Except( otherPair.Value ).ToArray(), otherPair.Value.FormatServerAndClearCommand );
        }
    }
}
