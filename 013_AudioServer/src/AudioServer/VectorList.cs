/*
 * Contract of index-based operations: two methods take an index and a value, three take an index
 * and give a value through out, and all five return a boolean. Three integer queries, three
 * BitmapSettings members and three out-only methods complete it.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace AudioServer;

internal interface VectorList
{
    bool ClearBuilder { get; }
    IEnumerable<BitmapSettings> RegisterActivity { get; }
    BitmapSettings ToggleGroup { get; }
    IEnumerable<BitmapSettings> EditAssistant { get; }

    /// <summary>
    /// Same signature as ControlInvoker.ToggleConnection but with no default, so callers through
    /// this interface must pass value.
    /// </summary>
    bool ToggleConnection(int index, int value);
    bool ExitComponent(int index, out int value);
    bool DisableToolbox(int index, int value);
    bool ProcessComponent(int index, out int value);
    bool EditContext(int index, out int value);
    int RebuildTemplate();
    int DisconnectDirectory();
    int DisposeQueue();
    void OpenTemplate(out AssignerRegularity regularity, out int index);
    void ResolveDomain(out AssignerRegularity regularity, out List<int> indices);
    void UncheckMemory(out int?[] values);
}
