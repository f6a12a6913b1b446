/*
 * Base class for the DSP query commands. It keeps the package, builds one conversion table over
 * each of the package's two stores, and defines the option keys the commands share. ToggleDevice
 * and QuoteDeployment list the input or output component domains nested in an address and convert
 * each one into a named record.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;

using PRIRORA.UtilsLib;

namespace DspIO
{
    abstract class WindowEditor
    {
        public const string domainName = "domainName";
        public const string activeFont = "sources";
        public const string sessionCache = "dests";
        
        private readonly GroupToken uriHandle;
        private readonly ProcessEventArgs<TreeNodeQueue>.BitmapTable pathCache;
        private readonly ProcessEventArgs<CommandDictionary>.BitmapTable uriCache;

        /// <summary>
        /// The tables are built after uriHandle is set because ExtractTextFile reads it; reordering
        /// would dereference a null package.
        /// </summary>
        protected WindowEditor(GroupToken queryID)
        {
            uriHandle = queryID;
            pathCache = new ProcessEventArgs<TreeNodeQueue>.BitmapTable(ExtractTextFile.SortPlugin);
            uriCache = new ProcessEventArgs<CommandDictionary>.BitmapTable(ExtractTextFile.UncheckAction);
        }

        public static NetManager lookupTable { get { return Router.EditImage.SortTemplate; } }
        public GroupToken ExtractTextFile { get { return uriHandle; } }
        public ProcessEventArgs<TreeNodeQueue>.BitmapTable SelectIcon { get { return pathCache; } }
        public ProcessEventArgs<CommandDictionary>.BitmapTable ShowDatabase { get { return uriCache; } }

        public IEnumerable<ProcessEventArgs<TreeNodeQueue>> ToggleDevice(Address queryID)
        {
            Domain[] nestedDomains = lookupTable.GetNestedDomains(queryID, IoStyle.Input, Signals.None);
            // Only component addresses are converted. Distinct removes repeats using the records'
            // value equality over object and domain name.
            return ClientAspectToken.AttachFile(nestedDomains.Where(domain => domain.Address.IsComponent).Select(SelectIcon.ReduceSelection)).Distinct();
        }

        public IEnumerable<ProcessEventArgs<CommandDictionary>> QuoteDeployment(Address queryID)
        {
            Domain[] nestedDomains = lookupTable.GetNestedDomains(queryID, IoStyle.Output, Signals.None);
            return ClientAspectToken.AttachFile(nestedDomains.Where(domain => domain.Address.IsComponent).Select(ShowDatabase.ReduceSelection)).Distinct();
        }
    }
}
