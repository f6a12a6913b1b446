/*
 * Declares an int-returning call and two calls that each take a list of EditorStream items.
 */
namespace AudioServer
{
    using System.Collections.Generic;

    interface MenuItemProvider
    {
        int ChangeVector();

        bool DeleteStub(List<EditorStream> items);

        void ClosePartition(List<EditorStream> items);
    }
}
