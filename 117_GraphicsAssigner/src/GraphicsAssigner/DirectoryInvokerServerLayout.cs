/*
 * Declares a callback that selects or deselects a function and returns a bool, and a generic
 * callback that reports a named value.
 */
namespace GraphicsAssigner
{
    public delegate bool FunctionSelectionHandler(DockingPaneScope function, bool selected);

    // Reports a named value
    public delegate void NamedValueHandler<T>(string name, T value);
}
