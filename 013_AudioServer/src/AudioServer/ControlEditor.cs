/*
 * Contract with an integer query and two methods taking a MenuItemEventArgs list, one returning a
 * flag.
 */
using System.Collections.Generic;

namespace AudioServer;

internal interface ControlEditor
{
    int QuoteActivity();
    bool DisposeStream(List<MenuItemEventArgs> items);
    void BatchBuildEmulator(List<MenuItemEventArgs> items);
}
