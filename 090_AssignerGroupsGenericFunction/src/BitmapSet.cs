/*
 * Builds one QueueEditor per enum value in categoryEnabled and keys it by that value. It then
 * wires the base components and registers the instance with AssistantSite. Each editor gets one
 * option per containerCollection entry. An option pairs that container resolved with keywordsCount
 * and the same-index namesLength table, or that container if the table is null, resolved with
 * lineList's text. UpdateHardware later looks up the editor for the current enum value and
 * unregisters it.
 */
using PRIRORA;
using PRIRORA.GenericFunctionLib;
using System;
using System.Collections.Generic;
using System.Linq;


namespace AssignerGroups.GenericFunction
{
    public class BitmapSet<T0> : ReferenceContextRegistryTree<T0> where T0 : struct
    {
        /// <summary>
        /// Holds one editor per enum value; Dictionary.Add throws if categoryEnabled contains a
        /// duplicate value.
        /// </summary>
        private readonly Dictionary<T0, QueueEditor> urlList;

        public BitmapSet(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string[] userDataID, T0 categoryID, string keywordsCount, string queryCache, ConnectionTable[] containerCollection, T0[] categoryEnabled, string[] lineList, ConnectionTable[] namesLength, AssistantInvoker userDataInitialized = AssistantInvoker.urlList, PRIRORA.NetworkTypes.AutoSection variableCollection = PRIRORA.NetworkTypes.AutoSection.urlList) : base(new PRIRORA.NetworkTypes.EnumValueEventArgs<T0>(categoryID), (IEnumerable<T0>)null)
        {
            this.urlList = new Dictionary<T0, QueueEditor>();
            // The categoryEnabled count drives the loop, and lineList and namesLength are read at
            // the same index, so each needs at least that many entries or indexing throws.
            int num = categoryEnabled.Count<T0>();
            for (int i = 0; i < num; i++)
            {
                ConnectionTable connectionTable = namesLength[i];
                string text = lineList[i];
                List<QueueEditor.OptionsInvoker> list = new List<QueueEditor.OptionsInvoker>();
                ConnectionTable[] array = containerCollection;
                // For example, two enum values and three containers give two editors with three
                // options each.
                foreach (ConnectionTable connectionTable2 in array)
                {
                    List<QueueEditor.OptionsInvoker> list2 = list;
                    PRIRORA.NetworkTypes.FunctionGroupId rVersion = connectionTable2.JoinAspect(keywordsCount);
                    // A null namesLength entry makes the same container resolve both values of the
                    // pair.
                    ConnectionTable rChildUrl = connectionTable ?? connectionTable2;
                    list2.Add(new QueueEditor.OptionsInvoker(rVersion, rChildUrl.JoinAspect(text)));
                }
                QueueEditor queueEditor = new QueueEditor();
                queueEditor.InsertPane(queryCache, list);
                this.urlList.Add(categoryEnabled[i], queueEditor);
            }
            AssistantInvoker assistantInvoker = userDataInitialized;
            global::GenericFunction.ActionSettingsRegistryTree rChildUrl2;
            // cancelInitialized uses variableCollection and parentVersion a fixed storage type,
            // and the default branch, which also covers urlList, takes only this instance.
            switch (assistantInvoker)
            {
                case AssistantInvoker.cancelInitialized:
                    rChildUrl2 = new SnapshotStorageGenericStorage(this, variableCollection);
                    break;
                case AssistantInvoker.parentVersion:
                    rChildUrl2 = new ClientStreamRegistryTree(this, GenericStorageProjectItemType.urlList);
                    break;
                default:
                    rChildUrl2 = new global::GenericFunction.CommandServiceRegistryTree(this);
                    break;
            }
            base.PrintFunction(new global::GenericFunction.ResourceTreeRegistryTree<T0>(urlList, cancelInitialized, parentVersion, childUrl, userDataID, this, (PRIRORA.NetworkTypes.DisplayAs)35), rChildUrl2, new global::GenericFunction.ToolboxOptionsRegistryTree(this));
            // The instance stays in the shared list until the next AssistantSite.JoinAspect call.
            AssistantSite.DetachBookmark<T0>(this);
        }

        protected override void UpdateHardware()
        {
            // An enum value with no editor, such as one missing from categoryEnabled, is skipped
            // instead of throwing.
            if (urlList.TryGetValue(base.DisconnectReference.EnumValue, out var value))
            {
                value.UnregisterEditor();
            }
        }
    }
}
