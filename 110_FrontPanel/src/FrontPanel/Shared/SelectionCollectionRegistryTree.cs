/*
 * Builds menu streams for function groups from names and optional settings, plus a set of blank
 * groups shared by all instances. A one-time static build, started from BuildFunctionGroups, makes
 * three linked blank streams. Four builder families each take a display name, either as a string
 * or as a NetworkFunctionId, and all of them funnel into CreateFunctionGroup. That method picks
 * the stream type and then fills a fixed run of positional slots with FindMenu. Each family maps
 * its parameters onto different slots, so a parameter with the same name can land in a different
 * slot depending on the method called.
 */
using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    public abstract class SelectionCollectionRegistryTree : AspectProvider
    {
        /// <summary>
        /// These fields are static, so the three blank streams are built once and shared by every
        /// instance. They stay null until the first BuildFunctionGroups call.
        /// </summary>
        private static MenuStream blankFunctions;
        private static MenuStream blankFunctionsSection;
        private static MenuStream blankFunctionsPage;

        static SelectionCollectionRegistryTree()
        {
        }

        protected SelectionCollectionRegistryTree()
        {
        }

        /// <summary>
        /// This and the next two properties return null until some instance has run
        /// BuildFunctionGroups.
        /// </summary>
        protected static MenuStream UncheckReference
        {
            get
            {
                return blankFunctions;
            }
        }

        protected static MenuStream UnregisterDomain
        {
            get
            {
                return blankFunctionsSection;
            }
        }

        protected static MenuStream RegisterQueue
        {
            get
            {
                return blankFunctionsPage;
            }
        }

        protected override void BuildFunctionGroups()
        {
            // Only blankFunctions is checked, because BuildBlankFunctions assigns all three fields
            // in one pass. Later calls from any instance do nothing.
            if (blankFunctions == null)
            {
                BuildBlankFunctions();
            }
        }

        /// <summary>
        /// Creates three blank streams (base, section, page) from named aspects of one connection
        /// table. Each stream is passed to the one above it through DetachDrive.
        /// </summary>
        private void BuildBlankFunctions()
        {
            // Initialize base blank functions MenuStream
            ConnectionTable panelConnectionTable = new ConnectionTable((AssignerRegularity.LayoutListItem), 0, 0);

            // Base blank functions
            blankFunctions = new MenuStream(panelConnectionTable.JoinAspect("BayFPBlankFunctions"));

            // Blank functions Section

            blankFunctionsSection = new MenuStream(panelConnectionTable.JoinAspect("BayFPBlankFunctionsSection"));
            blankFunctions.DetachDrive(blankFunctionsSection);

            // Blank functions Page

            blankFunctionsPage = new MenuStream(panelConnectionTable.JoinAspect("BayFPBlankFunctionsPage"));
            blankFunctionsSection.DetachDrive(blankFunctionsPage);

            // Blank functions Section -> Higher Level Page Functions
            MenuStream sourceAction = SearchComponent(ServerTypeServerLayout.firstName);

            // The counter runs from 1 to 12 inclusive, so the page stream is given the same source
            // stream through DetachDrive twelve times.
            for (int initiatorFlag = 1; initiatorFlag <= 12; initiatorFlag++)
            {
                blankFunctionsPage.DetachDrive(sourceAction);
            }
        }
        protected MenuStream BatchBuildProject(FunctionGroupId urlList, string cancelInitialized,
            string parentVersion,
            AssignerRegularity? childUrl = null, int? userDataID = null, int? categoryID = null, AssignerFunctionLocation keywordsCount = AssignerFunctionLocation.Various,
            string queryCache = null,
            IconServiceRegistryTree containerCollection = null,
            EffectsRackType? categoryEnabled = null
            )
        {
            // The string name is turned into a NetworkFunctionId through NavigateSolution with
            // LedColourType.Yellow and AssignerFunctionLocation.Various, then passed to the
            // NetworkFunctionId overload. The other string overloads below do the same.
            return BatchBuildProject(urlList, new NetworkFunctionId(PluginInvokerRegistryTree.NavigateSolution(cancelInitialized, LedColourType.Yellow), AssignerFunctionLocation.Various), parentVersion,
                childUrl, userDataID, categoryID, keywordsCount, queryCache,
                containerCollection, categoryEnabled);
        }

        protected MenuStream BatchBuildProject(FunctionGroupId urlList, NetworkFunctionId cancelInitialized,
            string parentVersion,
            AssignerRegularity? childUrl = null, int? userDataID = null, int? categoryID = null, AssignerFunctionLocation keywordsCount = AssignerFunctionLocation.Various,
            string queryCache = null,
            IconServiceRegistryTree containerCollection = null,
            EffectsRackType? categoryEnabled = null
            )
        {
            // parentVersion fills the first slot of the pair and queryCache the second, with a
            // placeholder when queryCache is null; the single childUrl slot gets a placeholder.
            // childUrl, userDataID, categoryID and keywordsCount shift one parameter along and
            // become the extra settings of the parentVersion slot. The containerCollection,
            // namesLength, encoder-press and PFL slots all get placeholders.
            return CreateFunctionGroup(urlList, cancelInitialized, parentVersion, null,
                childUrl, userDataID, categoryID, keywordsCount, null, null,
                queryCache,
                null, null, containerCollection, categoryEnabled);
        }
        protected MenuStream IncreaseProcess(FunctionGroupId urlList, string cancelInitialized,
            string parentVersion,
            AssignerRegularity? childUrl = null, int? userDataID = null, int? categoryID = null, AssignerFunctionLocation keywordsCount = AssignerFunctionLocation.Various,
            NetworkFunctionId queryCache = null,
            string containerCollection = null, string categoryEnabled = null, string lineList = null,
            IconServiceRegistryTree namesLength = null,
            EffectsRackType? userDataInitialized = null
            )
        {
            return IncreaseProcess(urlList, new NetworkFunctionId(PluginInvokerRegistryTree.NavigateSolution(cancelInitialized, LedColourType.Yellow), AssignerFunctionLocation.Various), parentVersion,
                childUrl, userDataID, categoryID, keywordsCount, queryCache,
                containerCollection, categoryEnabled, lineList,
                namesLength,
                userDataInitialized
                );
        }
        protected MenuStream IncreaseProcess(FunctionGroupId urlList, NetworkFunctionId cancelInitialized,
            string parentVersion,
            AssignerRegularity? childUrl = null, int? userDataID = null, int? categoryID = null, AssignerFunctionLocation keywordsCount = AssignerFunctionLocation.Various,
            NetworkFunctionId queryCache = null,
            string containerCollection = null, string categoryEnabled = null, string lineList = null,
            IconServiceRegistryTree namesLength = null,
            EffectsRackType? userDataInitialized = null
            )
        {
            // Both slots of the pair get placeholders, and parentVersion goes into the single
            // childUrl slot. Further on, queryCache fills the containerCollection slot,
            // containerCollection the optional PFL slot, categoryEnabled the namesLength slot and
            // lineList the encoder-press slot. namesLength and userDataInitialized choose the
            // stream type.
            return CreateFunctionGroup(urlList, cancelInitialized, null, parentVersion,
                childUrl, userDataID, categoryID, keywordsCount, queryCache, containerCollection,
                null,
                categoryEnabled, lineList,
                namesLength,
                userDataInitialized
                );
        }
        protected MenuStream SortNetwork(FunctionGroupId urlList, string cancelInitialized,
            string parentVersion, string childUrl,
            AssignerRegularity? userDataID = null, int? categoryID = null, int? keywordsCount = null, AssignerFunctionLocation queryCache = AssignerFunctionLocation.Various,
            NetworkFunctionId containerCollection = null, string categoryEnabled = null, string lineList = null,
            string namesLength = null, string userDataInitialized = null,
            IconServiceRegistryTree variableCollection = null, EffectsRackType? userDataCollection = null
            )
        {
            return SortNetwork(urlList, new NetworkFunctionId(PluginInvokerRegistryTree.NavigateSolution(cancelInitialized, LedColourType.Yellow), AssignerFunctionLocation.Various), parentVersion, childUrl,
                userDataID, categoryID, keywordsCount, queryCache,
                containerCollection, categoryEnabled, lineList,
                namesLength, userDataInitialized,
                variableCollection, userDataCollection
                );
        }
        protected MenuStream SortNetwork(FunctionGroupId urlList, NetworkFunctionId cancelInitialized,
            string parentVersion, string childUrl,
            AssignerRegularity? userDataID = null, int? categoryID = null, int? keywordsCount = null, AssignerFunctionLocation queryCache = AssignerFunctionLocation.Various,
            NetworkFunctionId containerCollection = null, string categoryEnabled = null, string lineList = null,
            string namesLength = null, string userDataInitialized = null,
            IconServiceRegistryTree variableCollection = null, EffectsRackType? userDataCollection = null
            )
        {
            // Each argument goes to the CreateFunctionGroup parameter of the same name and
            // position, so this is the only family that can fill every slot.
            return CreateFunctionGroup(urlList, cancelInitialized, parentVersion, childUrl,
                userDataID, categoryID, keywordsCount, queryCache, containerCollection, categoryEnabled, lineList,
                namesLength, userDataInitialized,
                variableCollection, userDataCollection);
        }
        protected MenuStream FindAddin(FunctionGroupId urlList, string cancelInitialized, IconServiceRegistryTree parentVersion = null,
            EffectsRackType? childUrl = null)
        {
            return FindAddin(urlList, new NetworkFunctionId(PluginInvokerRegistryTree.NavigateSolution(cancelInitialized, LedColourType.Yellow), AssignerFunctionLocation.Various), parentVersion, childUrl);
        }
        protected MenuStream FindAddin(FunctionGroupId urlList, NetworkFunctionId cancelInitialized,
            IconServiceRegistryTree parentVersion = null, EffectsRackType? childUrl = null)
        {
            // No names are given, so every slot after the first gets a placeholder; only the name
            // and the stream type vary.
            return CreateFunctionGroup(urlList, cancelInitialized, null, null,
                AssignerRegularity.Self, 0, 0, AssignerFunctionLocation.Various, null, null, null, null, null, parentVersion,
                childUrl);
        }

        /// <summary>
        /// The slot order is fixed: the name; a pair from parentVersion and lineList; childUrl;
        /// containerCollection; namesLength; the encoder-press label when
        /// HasFunctionPanelGroupEncoderPressLabels is set; categoryEnabled when HasBackstopPfl is
        /// set; then four placeholders. With both options set that is 12 FindMenu calls, and with
        /// neither it is 10.
        /// </summary>
        private MenuStream CreateFunctionGroup(FunctionGroupId urlList, NetworkFunctionId cancelInitialized,
            string parentVersion, string childUrl,
            AssignerRegularity? userDataID, int? categoryID, int? keywordsCount, AssignerFunctionLocation queryCache,
            NetworkFunctionId containerCollection, string categoryEnabled, string lineList,
            string namesLength, string userDataInitialized,
            IconServiceRegistryTree variableCollection, EffectsRackType? userDataCollection
            )
        {
            MenuStream organisingFunctionIndex;

            // variableCollection takes precedence over userDataCollection when both are given.
            // With neither, a plain MenuStream is made.
            if (variableCollection != null)
            {
                organisingFunctionIndex = new CommandDesignerRegistryTree(urlList, variableCollection);
            }
            else if (userDataCollection != null)
            {
                organisingFunctionIndex = new RegistryServiceRegistryTree(urlList, userDataCollection.Value);
            }
            else
            {
                organisingFunctionIndex = new MenuStream(urlList);
            }

            organisingFunctionIndex.FindMenu(cancelInitialized);

            // parentVersion gates the whole pair, so a lineList passed without parentVersion is
            // dropped.
            if (parentVersion != null)
            {
                // Only the three named slots (parentVersion, childUrl and categoryEnabled) receive
                // the userDataID, categoryID, keywordsCount and queryCache settings; the other
                // slots get only a function id.
                organisingFunctionIndex.FindMenu(parentVersion, userDataID, categoryID, keywordsCount, queryCache);
                organisingFunctionIndex.FindMenu(lineList == null ? AspectProvider.childUrl : PluginInvokerRegistryTree.NavigateSolution(lineList, LedColourType.Yellow));
            }
            else
            {
                // undefined but need the spaces anyway to keep the indexes in step
                organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
                organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
            }


            if (childUrl != null)
            {
                organisingFunctionIndex.FindMenu(childUrl, userDataID, categoryID, keywordsCount, queryCache);
            }
            else
            {
                // undefined but need the spaces anyway to keep the indexes in step
                organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
            }
            organisingFunctionIndex.FindMenu(containerCollection ?? AspectProvider.childUrl);
            organisingFunctionIndex.FindMenu(namesLength == null ? AspectProvider.childUrl : PluginInvokerRegistryTree.NavigateSolution(namesLength, LedColourType.Yellow));
            // This slot exists only when the option is set. When it is not, every later slot moves
            // up by one.
            if (Options.Options.HasFunctionPanelGroupEncoderPressLabels)
            {
                organisingFunctionIndex.FindMenu(userDataInitialized == null ? AspectProvider.childUrl : PluginInvokerRegistryTree.NavigateSolution(userDataInitialized, LedColourType.Yellow));
            }
            if (Options.Options.HasBackstopPfl)
            {
                // Optional PFL
                if (categoryEnabled != null)
                {
                    organisingFunctionIndex.FindMenu(categoryEnabled, userDataID, categoryID, keywordsCount, queryCache);
                }
                else
                {
                    // undefined but need the spaces anyway to keep the indexes in step
                    organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
                }
            }

            // These four trailing placeholders are added whatever arguments were passed.
            organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
            organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
            organisingFunctionIndex.FindMenu(AspectProvider.childUrl);
            organisingFunctionIndex.FindMenu(AspectProvider.childUrl);

            return organisingFunctionIndex;
        }
    }
}
