/*
 * Wraps a dictionary that maps each Subject to a FileSettingsActivityService, and uses that
 * service's ExitSolutionAndClonePane value as a results-cache id. FilterLive keeps only the
 * results whose cache id matches the stored one. CollectUpdates runs a query on each stored state
 * and packages the non-empty outcomes with their ids. Enumeration passes straight through to the
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
   internal sealed class SubjectQueryStates : IEnumerable<KeyValuePair<Subject, FileSettingsActivityService>>
   {
      private readonly Dictionary<Subject, FileSettingsActivityService> states = new Dictionary<Subject,FileSettingsActivityService>();

      public SubjectQueryStates(Dictionary<Subject, FileSettingsActivityService> states)
      {
         // The given dictionary replaces the initializer's one and is kept by reference, so
         // changes the caller makes, or makes through States, show up here.
         this.states = states;
      }

      public Dictionary<Subject, FileSettingsActivityService> States
      {
         get { return states; }
      }

      public int Count
      {
         get { return states.Count; }
      }

      public FileSettingsActivityService GetState(Subject subject)
      {
         return this.states.TryGetValueOrDefault(subject);
      }

      public SubjectAndQueryResults[] FilterLive(IEnumerable<SubjectAndQueryResults> results)
      {
         // ToArray forces evaluation now, so liveness is checked against the states as they are at
         // this call.
         var liveQueryStates = results.Where(IsLive);
         return liveQueryStates.ToArray();
      }

      public SubjectAndQueryResults[] CollectUpdates(Func<IProvidesResultsCache, IEnumerable<RoutingQueryResult>> query)
      {
         // Calls the query once per subject and records the state's current cache id next to its
         // results. Subjects with zero results are dropped: three subjects returning 2, 0 and 1
         // results give two entries.
         return
            this.states.Select(pair => new AddinEventArgsActivityService<Subject, ulong, RoutingQueryResult[]>(pair.Key, pair.Value.ExitSolutionAndClonePane, query(pair.Value).ToArray()))
               .Where(h => h.updatedResults.Length != 0)
               .Select(h => new SubjectAndQueryResults(h.subject, h.updatedResults, h.resultsCacheId))
               .ToArray();
      }

      public IEnumerator<KeyValuePair<Subject, FileSettingsActivityService>> GetEnumerator()
      {
         return states.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
      /// <summary>
      /// A result is live only when its subject has a state and that state's
      /// ExitSolutionAndClonePane equals the result's ResultsCacheId.
      /// </summary>
      private bool IsLive(SubjectAndQueryResults results)
      {
         var queryState = GetState(results.Subject);
         return queryState != null && queryState.ExitSolutionAndClonePane == results.ResultsCacheId;
      }
   }
}
