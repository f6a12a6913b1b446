/*
 * Registered DialogContext instances are kept in one shared list. DeployIcon calls NavigatePage on
 * each of them and then empties the list, and both the adding and the flushing happen under the
 * same lock.
 */
using PRIRORA.GenericFunctionLib;
using System.Collections.Generic;

namespace AssignerGroups.GenericFunction
{
    public static class IconService
    {
        static List<global::GenericFunction.IconDesigner> globalmap = new List<global::GenericFunction.IconDesigner>();
        static object sync_root_cache = new object();
        public static void SearchPartition<globalmap>(DialogContext<globalmap> instance)
            where globalmap : struct
        {
            lock (sync_root_cache)
                IconService.globalmap.Add(instance);
        }

        public static void DeployIcon()
        {
            lock (sync_root_cache)
            {
                foreach (var iconDesigner in globalmap)
                {
                    // The list is cleared after the loop, so each registration is handled by one
                    // DeployIcon call, and later calls see only instances registered since then.
                    iconDesigner.NavigatePage();
                }
                globalmap.Clear();
            }
        }
    }
}
