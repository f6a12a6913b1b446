/*
 * Builds, on first request, a "KVM Functions" menu with three user branches (regulars 1, 2 and 3),
 * each holding seven soft-key entries that route PCs, the aux input and the external keyboard and
 * mouse. Callers reach the menu only through the KvmFunctionsBranch property. That property builds
 * the tree under a lock the first time it is read and returns the same cached node on every later
 * read.
 */
using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.RalneRen.Configuration;

using PRIRORA.UFCommon.Platform;
using PRIRORA.UIFramework;

using PRIRORA.UIFramework.NavigationInterface;
using PRIRORA.UtilsLib;
using NetworkInterfaces;
using Options;
using OptionsInterface;

using PRIRORA.NetworkTypes.TopologyInterfaces;

namespace ViewModel
{
    class ConnectionOptionsViewOptions : XmlFileViewOptions
    {
        /// <summary>
        /// Null until the first read of KvmFunctionsBranch, then holds the single cached tree for
        /// the life of the object.
        /// </summary>
        MenuListNode kvmFunctionsBranch;
        readonly object LOCK = new Object();

        public ConnectionOptionsViewOptions()
        {

        }

        public MenuListNode KvmFunctionsBranch
        {
            get
            {
                // The lock makes concurrent first reads build the tree once; without it two
                // threads could each build a tree and one would be overwritten.
                lock (LOCK)
                {
                    if (null == kvmFunctionsBranch)
                    {
                        BuildKvmFunctionsBranch();
                    }
                    return kvmFunctionsBranch;
                }
            }
        }

        /// <summary>
        /// Runs only from inside the getter's lock. Its own reads of KvmFunctionsBranch re-enter
        /// that lock on the same thread, which a C# lock allows, and find the field already set, so
        /// they do not build again.
        /// </summary>
        void BuildKvmFunctionsBranch()
        {
            // The field must be assigned before the property is read below; otherwise each read
            // would find null and start another build recursively.
            kvmFunctionsBranch = SaveClient("KVM Functions");
            KvmFunctionsBranch.AddChild(CreateKvmUserBranch("User 1", AssignerRegularity.KvmUser, 1));
            KvmFunctionsBranch.AddChild(CreateKvmUserBranch("User 2", AssignerRegularity.KvmUser, 2));
            KvmFunctionsBranch.AddChild(CreateKvmUserBranch("User 3", AssignerRegularity.KvmUser, 3));

        }

        /// <summary>
        /// The title prefixes every entry label, and regular selects which user the functions act
        /// on. Every entry uses index 0 and targets Unit2.
        /// </summary>
        MenuListNode CreateKvmUserBranch(string title, AssignerRegularity regularity, int regular)
        {
            var userBranch = SaveClient(title);
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": PC1 to L", "CallUserPc1ToLeft", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": PC1 to R", "CallUserPc1ToRight", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": PC2 to L", "CallUserPc2ToLeft", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": PC2 to R", "CallUserPc2ToRight", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": Aux to L", "CallAuxInputToLeft", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": Aux to R", "CallAuxInputToRight", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            userBranch.AddChild(new FunctionMenuListNode(new SoftKeyFunctionMenuItem(title + ": Ext KB & M to PC1", "CallKeyboardAndMouseToUserPc1", regularity, regular, 0, AssignerFunctionLocation.Unit2)));
            return userBranch;
        }

    }
}
