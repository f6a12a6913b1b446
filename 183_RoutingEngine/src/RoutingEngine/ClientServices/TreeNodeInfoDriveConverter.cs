/*
 * Holds the results of running a query and answers route-based lookups over them.
 * BatchBuildEmulator runs the query, stores the top-level results and starts a background task
 * that indexes every result, nested ones included, by address. A manual-reset event holds lookups
 * back until that task ends. The route methods hand ImageCollectionDriveConverter a lazily
 * evaluated set of related results from EditSymbol, so the wait happens only when that set is
 * enumerated. DeployCommand and ReplacePage edit the top-level array only.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
sealed class TreeNodeInfoDriveConverter : IEnumerable<RoutingQueryResult>
{
/// <summary>
/// Ids come from a process-wide counter starting at zero, so the first instance gets id 0.
/// </summary>
public TreeNodeInfoDriveConverter (Query query, int sessionId = 0) {
PriroraAssert.Assert (query != null, "query != null");

// The id counter is static and incremented under a lock, so instances created concurrently
// receive distinct ids.
lock (nextIdLock)
id = nextId++;
this.sessionId = sessionId;
this.query = query;
}

/// <summary>
/// Must run before enumeration, DeployCommand or ReplacePage, since results stays null until here;
/// each call replaces the results and rebuilds the index.
/// </summary>
public void BatchBuildEmulator () {
// An earlier indexing is waited for first, so it can neither fill nor signal after the reset.
flattenTask?.ContinueWith (_ => { }).Wait ();
flattenedResultsReady.Reset ();
results = QueueDictionaryDriveConverter.DisposeGroup<RoutingQueryResult> (Query.Run ());

UpdateStub ();
}

/// <summary>
/// Appends by copying the array. The address index is not rebuilt, so IncreaseProject finds the
/// added results only after the next BatchBuildEmulator.
/// </summary>
public void DeployCommand (IEnumerable<RoutingQueryResult> results) {
var resultsList = new List<RoutingQueryResult> (this.results);
resultsList.AddRange (results);
this.results = resultsList.ToArray ();
}

public void ReplacePage (IEnumerable<RoutingQueryResult> results) {
var resultsList = new List<RoutingQueryResult> (this.results);
// List.Remove drops only the first equal item for each input, so removing [A] from [A, B, A]
// leaves [B, A].
foreach (var result in results)
resultsList.Remove (result);
this.results = resultsList.ToArray ();
}

/// <summary>
/// Fire-and-forget: BatchBuildEmulator returns before indexing finishes. An exception thrown in
/// DeploySymbol leaves no index, which lookups report, and the event is still set.
/// </summary>
async void UpdateStub () {
var task = Task.Run (() => {
try {
DeploySymbol ();
}
catch (System.Exception) {
// A null index marks a failed build; IncreaseProject checks for it after the wait.
flattenedResults = null;
}
// Set outside the try, so waiting lookups are released whether or not indexing succeeded.
flattenedResultsReady.Set ();
});
flattenTask = task;
await task.ConfigureAwait (false);
}

void InsertEmulator (IEnumerable<RoutingQueryResult> results) {
foreach (var result in results) {
// A later entry with the same address overwrites an earlier one, so the last result visited in
// this depth-first walk wins.
flattenedResults[result.Address] = result;
	
if (result.Nested != null && result.Nested.Count > 0)
InsertEmulator (result.Nested);
}
}

public ulong Id { get { return id; } }
public int SessionId { get { return sessionId; } }
Query Query { get { return query; } }

DomainsManager Domains { get { return NetManager.Instance.Domains; } }

public RoutingQueryResult IncreaseProject (Address address) {
// Blocks until a build has finished; before the first BatchBuildEmulator the event is unset, so
// this waits with no limit.
flattenedResultsReady.WaitOne ();

if (flattenedResults == null) {
PriroraAssert.Fail ("Flattened results are not ready.");
return null;
}

RoutingQueryResult result;
if (flattenedResults.TryGetValue (address, out result))
return result;

return null;
}

/// <summary>
/// Resolves a redirected address to its original domain's address, or returns the input when the
/// redirector finds no original domain.
/// </summary>
Address ListMemory (Address address) {
var originalDomain = Domains.Redirector.GetOriginalDomain (address);
return originalDomain != null ? originalDomain.Address : address;
}

public IEnumerable<RoutingQueryResult> ExitPackage (Route route) {
PriroraAssert.Assert (route != null, "route != null");

var q = Query;
if (q == null)
return new RoutingQueryResult [0];
return ImageCollectionDriveConverter.CheckComponent (route, q.Subjects,
EditSymbol (route));
}

public IEnumerable<RoutingQueryResult> InsertControl (Route route) {
PriroraAssert.Assert (route != null, "route != null");

var q = Query;
if (q == null)
return new RoutingQueryResult [0];
return ImageCollectionDriveConverter.CleanAspect (route, q.Subjects,
EditSymbol (route));
}

public IEnumerable<RoutingQueryResult> FormatStream (Route route, Domain subjectDomain) {
PriroraAssert.Assert (route != null, "route != null");
PriroraAssert.Assert (subjectDomain != null, "subjectDomain is null");

if (!ImageCollectionDriveConverter.AddCommand (route, subjectDomain))
return new RoutingQueryResult [0];

if (Query == null)
return new RoutingQueryResult [0];
return ImageCollectionDriveConverter.SortVector (route, EditSymbol (route),
subjectDomain);
}

public IEnumerable<RoutingQueryResult> ExtractControl (Route route, Domain subjectDomain) {
PriroraAssert.Assert (route != null, "route != null");
PriroraAssert.Assert (subjectDomain != null, "subjectDomain is null");

// Returns early on the opposite outcome of AddCommand from FormatStream.
if (ImageCollectionDriveConverter.AddCommand (route, subjectDomain))
return new RoutingQueryResult [0];

if (Query == null)
return new RoutingQueryResult [0];
return ImageCollectionDriveConverter.DisposeGroup (route, EditSymbol (route), 
subjectDomain);
}

public IEnumerable<RoutingQueryResult> ConnectPath (Route route, Domain subjectDomain) {
PriroraAssert.Assert (route != null, "route != null");

// A null subject domain skips the AddCommand check here, while FormatStream requires a domain.
if (subjectDomain != null)
if (!ImageCollectionDriveConverter.AddCommand (route, subjectDomain))
return new RoutingQueryResult [0];

if (Query == null)
return new RoutingQueryResult [0];
return ImageCollectionDriveConverter.QuoteActivity (route, EditSymbol (route),
subjectDomain);
}

public IEnumerable<RoutingQueryResult> SearchVector (Route route, Domain subjectDomain) {
PriroraAssert.Assert (route != null, "route != null");

if (subjectDomain != null)
if (ImageCollectionDriveConverter.AddCommand (route, subjectDomain))
return new RoutingQueryResult [0];

var q = Query;
if (q == null)
return new RoutingQueryResult [0];
return ImageCollectionDriveConverter.DisposeStream (route, q.Subjects,
EditSymbol (route), subjectDomain);
}

/// <summary>
/// An iterator, so nothing runs and no lookup blocks until the caller enumerates it. It yields at
/// most three results: the source peek's own, then those for the component's AliasedBy and Aliasing
/// addresses, each only when found in the index.
/// </summary>
IEnumerable<RoutingQueryResult> EditSymbol (Route route) {
PriroraAssert.Assert (route != null, "route != null");

var q = Query;
if (q != null) {
var sourcePeek = ImageCollectionDriveConverter.OrderResource (route, q.Subjects);
if (sourcePeek != Address.FullyMasked) {
	
var domainsManager = Domains;

if (domainsManager != null) {
var sourceOriginalPeek = ListMemory (sourcePeek);
var peekDomain = domainsManager.GetDomain (sourceOriginalPeek);
if (peekDomain != null) {
var result = IncreaseProject (sourceOriginalPeek);
if (result != null)
yield return result;

var router = q.Router;
var peekComponent = router != null ?
ReferenceManagerDriveConverter.QuoteActivity (router, peekDomain as Component) : null;
if (peekComponent != null) {
var aliasedBy = peekComponent.AliasedBy;
if (aliasedBy != Domain.NoAlias) {
var aliasedByResult = IncreaseProject (aliasedBy);
if (aliasedByResult != null)
yield return aliasedByResult;
}

var aliasing = peekComponent.Aliasing;
if (aliasing != Domain.NoAlias) {
var aliasingResult = IncreaseProject (aliasing);
if (aliasingResult != null)
yield return aliasingResult;
}
}
}
}
}
}
}

/// <summary>
/// Enumerates top-level results only; nested ones are reachable through IncreaseProject.
/// </summary>
public IEnumerator<RoutingQueryResult> GetEnumerator () {
foreach (var iter in results)
yield return iter;
}

IEnumerator IEnumerable.GetEnumerator () {
return GetEnumerator ();
}

void DeploySymbol () {
try {
ThreadManager.AddAndSetDebugName ("ResultsCache.BuildFlattenedResults");
// The capacity counts only top-level results; nested entries grow the dictionary beyond it.
flattenedResults = new Dictionary<Address, RoutingQueryResult> (results.Length);

foreach (var result in results) {
flattenedResults[result.Address] = result;

if (result.Nested != null)
InsertEmulator (result.Nested);
}
}
finally {
ThreadManager.ClearDebugName ();
}
}

static ulong nextId;
static readonly object nextIdLock = new object ();
RoutingQueryResult[] results;
Dictionary<Address, RoutingQueryResult> flattenedResults;
/// <summary>
/// Manual reset: once set it stays set, so every lookup passes until the next BatchBuildEmulator
/// resets it.
/// </summary>
readonly ManualResetEvent flattenedResultsReady = new ManualResetEvent (false);
Task flattenTask;
readonly ulong id;
readonly int sessionId;
readonly Query query;
}
}
