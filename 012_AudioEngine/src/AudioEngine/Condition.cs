/*
 * Holds state for two per-index slots plus a few scalars, under labels that describe a Lissajous
 * phase scope, and sends that state out in two ways. IncreaseSelection writes every field, in a
 * fixed order and under the uriCache lock, into a PageProvider and passes it to sessionCache.
 * InsertDeployment reports each field through the base helpers with a fixed id and label, and
 * stops at the first failure. The constructor builds the per-slot arrays and context entries
 * before QuoteServer sets the scalar defaults. RebuildSolution changes one value under the same
 * lock and forwards it at once.
 */
namespace AudioEngine
{
    using System;
    using System.Linq;
    using System.Threading;

    public class Condition : DriveProvider
    {
        /// <summary>
        /// Gives the base a two-entry context list derived from activeFont, the literal 2 (which
        /// matches the two-element arrays below) and a fixed set of ids, then builds this class's
        /// own per-slot state.
        /// </summary>
        public Condition(XmlFileFactory queryID, int activeFont) : base(queryID, activeFont, CloneAssistant(activeFont), 2, 0x2bf0, 0x1264, 0x1262, 0x1260, 0x1266, 0x1268, 0x1272, 0x126a, 0x1270, 0x126c)
        {
            this.propStoreSet = new int[2];
            this.@lock = new bool[2];
            this.variableID = new System.Collections.Generic.List<DriveProvider.ResourceService>();
            for (int i = 0; i < 2; i++)
            {
                // Each slot takes two consecutive indices from a block of four per activeFont. For
                // activeFont 3, slot 0 gets 12 and 13 and slot 1 gets 14 and 15, so neighbouring
                // activeFont values never share an index.
                int argumentCache = (2 * ((activeFont * 2) + i));
                this.variableID.Add(new DriveProvider.ResourceService { queryID = new XmlFileContext(0x11, argumentCache), activeFont = new XmlFileContext(0x11, argumentCache + 1) });
            }
            this.previousLog = new System.Collections.Generic.List<QueueSet>();
            // The third argument equals the currentLog constant declared below.
            this.previousLog.Add(new QueueSet(20, activeFont, 320));
            for (int j = 0; j < this.propStoreSet.Count<int>(); j++)
            {
                this.propStoreSet[j] = 0;
                this.@lock[j] = false;
            }
            // QuoteServer runs last, once the arrays and lists exist. It does not touch
            // propStoreSet or @lock, so those keep the zero and false values set just above.
            this.QuoteServer();
        }

        private static System.Collections.Generic.List<XmlFileContext> CloneAssistant(int configurationMapID)
        {
            System.Collections.Generic.List<XmlFileContext> list2;
            System.Collections.Generic.List<XmlFileContext> list = new System.Collections.Generic.List<XmlFileContext>();
            list.Add(new XmlFileContext(0x13, configurationMapID));
            list.Add(new XmlFileContext(0x12, configurationMapID));
            list2 = list;
            return list2;
        }

        /// <summary>
        /// Resets only the scalar fields. reasonEnabled copies whatever the inherited
        /// activePropStore holds when this runs.
        /// </summary>
        public sealed override void QuoteServer()
        {
            this.cancelCount = false;
            this.reasonEnabled = this.activePropStore;
            this.parentName = 0u;
            this.variablePosition = 0f;
            this.handlerMap = 1f;
            this.wrapperSet = 1f;
        }

        public override void IncreaseSelection()
        {
            PageProvider provider;
            int i;
            object argumentCache = default(object);
            bool lockTaken = false;
            try
            {
                // RebuildSolution takes the same uriCache lock, so a value update cannot land
                // partway through this snapshot.
                Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                provider = PageProvider.ReplaceDeployment(0x125c, 0x2000);
                provider.ExtractPackage(base.ExtractTeltanex);
                provider.DeployAspect(this.pathCache);
                // Both per-slot loops index the two-element arrays, so a base.EditAssembly above 2
                // throws IndexOutOfRangeException. The finally block still releases the lock.
                for (i = 0; i < base.EditAssembly; i++)
                {
                    provider.ExtractPackage(this.propStoreSet[i]);
                }
                provider.DeployAspect(this.cancelCount);
                provider.SplitProject(this.reasonEnabled);
                provider.ResolveFile(this.parentName);
                provider.SearchMenu(this.variablePosition);
                provider.SearchMenu(this.handlerMap);
                for (int j = 0; j < base.EditAssembly; j++)
                {
                    provider.DeployAspect(this.@lock[j]);
                }
                provider.SearchMenu(this.wrapperSet);
                provider.CloseEmulator();
                // The order of the writes above and the write method used for each value define
                // the record handed on here. Reordering or retyping any field changes what is
                // sent.
                this.sessionCache.QuoteDeployment(provider, false);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(argumentCache);
                }
            }
        }

        public override bool InsertDeployment()
        {
            // Every later report sits behind &&, so once one returns false the rest are skipped
            // and false is returned. True means every report succeeded.
            bool handlerHeader = base.OpenPackage(0x125f, "Lissajous phase Scope used", this.pathCache);
            for (int i = 0; i < base.EditAssembly; i++)
            {
                handlerHeader = handlerHeader && base.SaveImage(0x1265, "Lissajous phase scope input route", i, i, this.propStoreSet[i]);
                handlerHeader = handlerHeader && base.HidePlugin(0x126d, "Lissajous phase scope phase invert", i, i, this.@lock[i]);
            }
            handlerHeader = (handlerHeader && base.OpenPackage(0x1263, "Lissajous phase Scope in state", this.cancelCount)) && base.CleanAspect(0x1261, "Lissajous phase scope sample rate", this.reasonEnabled);
            return (((handlerHeader && base.EditComponent(0x1267, "Lissajous phase scope meter type", this.parentName)) && base.GenerateMethod(0x1269, "Lissajous phase scope peak hold time", this.variablePosition)) && (base.GenerateMethod(0x126b, "Lissajous phase scope leq time", this.handlerMap) && base.GenerateMethod(0x126f, "Lissajous phase scope zoom", this.wrapperSet)));
        }

        public float RebuildSolution
        {
            set
            {
                object argumentCache = default(object);
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(argumentCache = this.uriCache, ref lockTaken);
                    // The field is set and forwarded under the lock IncreaseSelection takes, so no
                    // snapshot can fall between the two steps.
                    this.wrapperSet = value;
                    base.CloseTeltanex(0x126e, this.wrapperSet);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(argumentCache);
                    }
                }
            }
        }

        /// <summary>
        /// Equals the literal passed to the QueueSet in the constructor.
        /// </summary>
        public const int currentLog = 320;
        public const int outputSet = 160;
    }
}
