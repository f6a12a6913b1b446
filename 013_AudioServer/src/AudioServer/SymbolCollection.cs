/*
 * Contract exposing an ActionScope and two parameterless void methods to callers.
 */
namespace AudioServer;

internal interface SymbolCollection
{
    ActionScope SplitMenuItem { get; }
    void DeleteReference();
    void ResolveSelection();
}
