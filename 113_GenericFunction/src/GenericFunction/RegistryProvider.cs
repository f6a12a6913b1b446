/*
 * Contract with one EventHandler event and operations that take MenuItemInfo, MethodStream,
 * PathStream and enum arguments, and BitmapDictionary.BatchBuildTemplate receives an instance of
 * it. ShowBuilder takes its first argument by ref, so an implementation can write a bool back to
 * the caller's variable.
 */
using Project;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.GenericFunctionLib {
    public interface RegistryProvider {
        event EventHandler propStoreLength;

        void UnregisterWindow();

        void ExitToolbox();

        void ExtractBitmap();

        void BatchBuildOutline(MenuItemInfo queryID, AssemblyTree activeFont, MethodStream sessionCache);

        void AllocateNode(int queryID);

        void FormatActivity();

        void ReduceGroup(double queryID);

        void ToggleDatabase(BitmapDictionary queryID, PathStream activeFont);

        void ShowBuilder(ref bool queryID, MethodStream activeFont, GroupProvider sessionCache);

        void RebuildEditor(MethodStream queryID, ToolboxAttribute activeFont, PathStream sessionCache);
    }
}
