/*
 * Declares three events whose handler types come from ActivatorLayout, three read-only
 * ActivatorLayout.Input properties, and one call that takes an index.
 */
namespace AudioServer
{
    interface ConnectionToken
    {
        event ActivatorLayout.ServerInfo rootNameAndcurrentKeywords;

        event ActivatorLayout.SolutionFactory syncObjectAvailable;

        event System.Action reasonInstance;

        ActivatorLayout.Input ResolveControl { get; }

        ActivatorLayout.Input ClearMenu { get; }

        ActivatorLayout.Input DisablePartition { get; }

        void DeleteAssistant(int index);
    }
}
