/*
 * Contract with two methods taking a nullable int, one returning one, and an Action event; it is
 * an interface, not an EventArgs subclass.
 */
using System;

namespace AudioServer;

internal interface GroupEventArgs
{
    void CheckComponent(Nullable<int> value);
    void CleanAspect(Nullable<int> value);
    Nullable<int> SortVector();

    event Action reasonCount;
}
