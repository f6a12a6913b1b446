using System.Runtime.CompilerServices;

// DanteDotNet builds its routing channels on SolteRen's channel classes: it implements their internal
// members and marks its channels stale.
[assembly: InternalsVisibleTo("DanteDotNet")]
