using System.Windows.Controls;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Provides a Group Builder for creating the relevant small screen control and function groups
    /// that are shared by subsidiary snapshot encoders
    /// </summary>
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        #region Constructor

        /// <summary>
        /// Nothing is set up at construction; all building is done by the static lookups.
        /// </summary>
        public SharedSmallScreenEffectsGroups() { }

        #endregion Constructor

        #region Overrides

        /// <summary>
        /// Override the functionality to allow the derived encoder to build the relative control groups
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        /// <summary>
        /// Override the functionality to allow the derived encoder to build the relative function groups
        /// </summary>
        protected override void BuildFunctionGroups()
        {
        }



        #endregion Overrides

        #region Helpers

        /// <summary>
        /// Exposes a public method to allow derived subsidiary encoders to build the relative control groups
        /// </summary>
        public static ControlGroup BuildControlGroup(EffectsRackType type, ControlGroupSpecifier groupSpecifier)
        {
            // Every case returns directly, so there is no fall-through between different builders.
            // Where several case labels share one builder, the type is passed on so that one
            // builder can serve several rack types.
            switch (type)
            {
                // AllPass is the only case whose builder is defined in this file.
                case EffectsRackType.AllPass:
                    return BuildAllPassControlGroup(groupSpecifier);
                case EffectsRackType.CommandMenu:
                    return IncreaseMenuItem(groupSpecifier);
                case EffectsRackType.CommandToolbar:
                    return PublishGroup(groupSpecifier);
                case EffectsRackType.DatabaseItem:
                    return DisposeIcon(groupSpecifier);
                case EffectsRackType.DatabaseToolbox:
                // These five types share one builder, which receives the type to tell them apart.
                // The function side groups the same five types the same way.
                case EffectsRackType.DatabaseView:
                case EffectsRackType.DatabaseDetails:
                case EffectsRackType.DirectoryDetails:
                case EffectsRackType.DirectoryToolbox:
                    return UnregisterMemory(groupSpecifier, type);
                case EffectsRackType.DirectoryItem:
                    return SearchIcon(groupSpecifier);
                case EffectsRackType.FileComponent:
                    return DetachNetwork(groupSpecifier);
                case EffectsRackType.FileEvent:
                    return ChangeProcess(groupSpecifier);
                case EffectsRackType.FileHandling:
                    return ReduceDialog(groupSpecifier);
                case EffectsRackType.FileCopy:
                    return CheckTeltanex(groupSpecifier);
                case EffectsRackType.FileFactory:
                // The three file types share one builder and pass the type on, matching the
                // grouping in BuildFunctionGroup.
                case EffectsRackType.FileFilter:
                case EffectsRackType.FilesHandling:
                    return SplitEditor(groupSpecifier, type);
                case EffectsRackType.FuncCompound:
                    return FindActivator(groupSpecifier);
                case EffectsRackType.FuncEvent:
                    return IncreaseContext(groupSpecifier);
                case EffectsRackType.FuncParameter:
                    return BuildAddin(groupSpecifier);
                case EffectsRackType.FuncResult:
                    return InsertConnection(groupSpecifier);
                case EffectsRackType.FuncVariable:
                    return CloseView(groupSpecifier);
                case EffectsRackType.EquipAperture:
                    return FreeActivity(groupSpecifier);
                case EffectsRackType.EquipCommand:
                    return CloseActivity(groupSpecifier);
                case EffectsRackType.EquipCondition:
                    return FreeReference(groupSpecifier);
                case EffectsRackType.EquipConvertor:
                    return AddStub(groupSpecifier);
                case EffectsRackType.EquipSwitch:
                    return EnableDatabase(groupSpecifier);
                case EffectsRackType.GeneralComponent:
                // The three general types are grouped here and in BuildFunctionGroup alike, with
                // the type passed through.
                case EffectsRackType.GeneralResource:
                case EffectsRackType.GeneralSolution:
                    return CloseConfig(groupSpecifier, type);
                case EffectsRackType.GeneralCheck:
                    return EnablePane(groupSpecifier);
                case EffectsRackType.GeneralEvent:
                    return IncreaseActivity(groupSpecifier);
                case EffectsRackType.GeneralLink:
                    return AttachSymbol(groupSpecifier);
                case EffectsRackType.GeneralMemory:
                    return SortDirectory(groupSpecifier);
                case EffectsRackType.GeneralMethod:
                    return SearchMethod(groupSpecifier);
                case EffectsRackType.GeneralTeltanex:
                    return ClearImage(groupSpecifier);
                case EffectsRackType.GeneralProject:
                    return SearchPackage(groupSpecifier);
                case EffectsRackType.GroupConnection:
                    return UncheckConnection(groupSpecifier);
                case EffectsRackType.GroupSymbol:
                    return JoinIcon(groupSpecifier);
                case EffectsRackType.TreeSelection:
                    return ViewSelection(groupSpecifier);
                case EffectsRackType.TreeClient:
                    return SortClient(groupSpecifier);
                case EffectsRackType.SwitchCommand:
                    return AllocateDatabase(groupSpecifier);
                case EffectsRackType.TemplateSelection:
                case EffectsRackType.TemplateIcon:
                    return ToggleSelection(groupSpecifier, type);
                case EffectsRackType.TemplateForm:
                    return AttachForm(groupSpecifier);
                case EffectsRackType.ViewResource:
                    return ResolveDirectory(groupSpecifier);
                case EffectsRackType.ViewSelection:
                    return CopyMenuItem(groupSpecifier);
                case EffectsRackType.ViewOptions:
                case EffectsRackType.ViewMiniature:
                case EffectsRackType.ViewProjection:
                    return CopyTemplate(groupSpecifier, type);
                case EffectsRackType.StreamConfigjs:
                    return CopyClient(groupSpecifier);
                case EffectsRackType.StreamMemory:
                    return QuoteMemory(groupSpecifier);
                case EffectsRackType.WindowMain:
                case EffectsRackType.WindowOptions:
                case EffectsRackType.WindowProperties:
                    return DetachTeltanex(groupSpecifier, type);
                case EffectsRackType.DisposeDialog:
                case EffectsRackType.DisposeAction:
                    return DisposeDisk(groupSpecifier, type);
                case EffectsRackType.WindowComponent:
                    return ReduceStream(groupSpecifier);
                case EffectsRackType.WorkspaceResource:
                    return DeployGroup(groupSpecifier);
                case EffectsRackType.WorkspaceEvent:
                    return DeployNode(groupSpecifier);
                case EffectsRackType.WorkspaceSelection:
                    return LoadIcon(groupSpecifier);
                case EffectsRackType.WorkspaceProject:
                    return SearchTemplate(groupSpecifier);
                case EffectsRackType.WorkspaceEditor:
                    return SplitMenu(groupSpecifier);
                case EffectsRackType.WorkspaceDeployment:
                    return FreeAspect(groupSpecifier);
                case EffectsRackType.XmlPartition:
                    return CleanPartition(groupSpecifier);
                case EffectsRackType.XmlDatabase:
                // Six XML types share one builder, which gets the type to tell them apart. The
                // same six are grouped together on the function side.
                case EffectsRackType.XmlConfiguration:
                case EffectsRackType.XmlRepository:
                case EffectsRackType.XmlCommandAssigner:
                case EffectsRackType.XmlWorkspace:
                case EffectsRackType.XmlIconView:
                    return DeployConfig(groupSpecifier, type);
                case EffectsRackType.XmlSiteAuthorization:
                    return AddMethod(groupSpecifier);
                case EffectsRackType.RegistryDatabase:
                case EffectsRackType.RegistryComponent:
                    return DisconnectRegistry(groupSpecifier, type);
                case EffectsRackType.BuilderScroller:
                    return ExitBuilder(groupSpecifier);
                case EffectsRackType.CompareDialog:
                    return PrintPath(groupSpecifier);
                case EffectsRackType.DictionaryBlock:
                    return CopyPackage(groupSpecifier);
                case EffectsRackType.ToggleAction:
                    return AllocateTemplate(groupSpecifier);
                case EffectsRackType.SearchFile:
                    return JoinContext(groupSpecifier);
                case EffectsRackType.SearchPacket:
                    return ChangeActivator(groupSpecifier);
                case EffectsRackType.ServerProject:
                    return UnregisterServer(groupSpecifier);
                case EffectsRackType.StudioPanel:
                    return AllocateRegistry(groupSpecifier);
                case EffectsRackType.ViewPanel:
                    return JoinNode(groupSpecifier);
                case EffectsRackType.ClaimButton:
                    return DisconnectAction(groupSpecifier);
                case EffectsRackType.ViewForm:
                    return ViewBookmark(groupSpecifier);
                case EffectsRackType.CommandView:
                    return ListAction(groupSpecifier);

            }

            // Any type with no case above falls through to here, so callers always get null, never
            // an exception, for an unhandled type. A value added to EffectsRackType gets no
            // control group until a case is added to this switch.
            return null;
        }

        /// <summary>
        /// Exposes a public method to allow derived subsidiary encoders to build the relative function groups
        /// </summary>
        public static FunctionGroup BuildFunctionGroup(EffectsRackType type, FunctionGroupSpecifier groupSpecifier)
        {
            // This switch covers the same set of rack types as the one in BuildControlGroup, but
            // the cases are listed in a slightly different order: FileCopy and the file-filter
            // cases come before FileEvent here. Order does not matter in a switch on distinct
            // constants. Keep the two case sets identical when adding a type, or one lookup
            // returns null for it.
            switch (type)
            {
                // This matches the AllPass case in BuildControlGroup, and the builder is defined
                // at the end of this file.
                case EffectsRackType.AllPass:
                    return BuildAllPassFunctionGroup(groupSpecifier);
                case EffectsRackType.CommandMenu:
                    return OpenStub(groupSpecifier);
                case EffectsRackType.CommandToolbar:
                    return CloseToolbar(groupSpecifier);
                case EffectsRackType.DatabaseItem:
                    return AddDisk(groupSpecifier);
                case EffectsRackType.DatabaseToolbox:
                // This group must list the same types as the matching group in BuildControlGroup,
                // or a type could resolve on one side and not the other.
                case EffectsRackType.DatabaseView:
                case EffectsRackType.DatabaseDetails:
                case EffectsRackType.DirectoryDetails:
                case EffectsRackType.DirectoryToolbox:
                    return InsertDialog(groupSpecifier, type);
                case EffectsRackType.DirectoryItem:
                    return IncreaseImage(groupSpecifier);
                case EffectsRackType.FileComponent:
                    return RegisterConnection(groupSpecifier);
                case EffectsRackType.FileCopy:
                    return CloseAspect(groupSpecifier);
                case EffectsRackType.FileFactory:
                case EffectsRackType.FileFilter:
                case EffectsRackType.FilesHandling:
                    return SortEditor(groupSpecifier, type);
                case EffectsRackType.FileEvent:
                    return ExitRegistry(groupSpecifier);
                case EffectsRackType.FileHandling:
                    return OrderSelection(groupSpecifier);
                case EffectsRackType.FuncCompound:
                    return ReplaceMenu(groupSpecifier);
                case EffectsRackType.FuncEvent:
                    return OpenToolbar(groupSpecifier);
                case EffectsRackType.FuncParameter:
                    return ExitCommand(groupSpecifier);
                case EffectsRackType.FuncResult:
                    return ListFile(groupSpecifier);
                case EffectsRackType.FuncVariable:
                    return CopyBookmark(groupSpecifier);
                case EffectsRackType.EquipAperture:
                    return AttachTextFile(groupSpecifier);
                case EffectsRackType.EquipCommand:
                    return ProcessMethod(groupSpecifier);
                case EffectsRackType.EquipCondition:
                    return QuoteLine(groupSpecifier);
                case EffectsRackType.EquipConvertor:
                    return RebuildToolbox(groupSpecifier);
                case EffectsRackType.EquipSwitch:
                    return JoinSymbol(groupSpecifier);
                case EffectsRackType.GeneralComponent:
                case EffectsRackType.GeneralResource:
                case EffectsRackType.GeneralSolution:
                    return LoadResource(groupSpecifier, type);
                case EffectsRackType.GeneralCheck:
                    return FindCommand(groupSpecifier);
                case EffectsRackType.GeneralEvent:
                    return DisconnectBuilder(groupSpecifier);
                case EffectsRackType.GeneralLink:
                    return QuoteDeployment(groupSpecifier);
                case EffectsRackType.GeneralMemory:
                    return ToggleTextFile(groupSpecifier);
                case EffectsRackType.GeneralMethod:
                    return DisconnectMemory(groupSpecifier);
                case EffectsRackType.GeneralTeltanex:
                    return EditIcon(groupSpecifier);
                case EffectsRackType.GeneralProject:
                    return AttachSolution(groupSpecifier);
                case EffectsRackType.GroupConnection:
                    return CloseWindow(groupSpecifier);
                case EffectsRackType.GroupSymbol:
                    return QuoteCondition(groupSpecifier);
                case EffectsRackType.TreeSelection:
                    return FreeToolbox(groupSpecifier);
                case EffectsRackType.TreeClient:
                    return ListTreeNode(groupSpecifier);
                case EffectsRackType.SwitchCommand:
                    return ConnectWindow(groupSpecifier);
                case EffectsRackType.TemplateSelection:
                case EffectsRackType.TemplateIcon:
                    return DeployAddin(groupSpecifier, type);
                case EffectsRackType.TemplateForm:
                    return CleanContext(groupSpecifier);
                case EffectsRackType.ViewResource:
                    return SplitResource(groupSpecifier);
                case EffectsRackType.ViewSelection:
                    return EditTeltanex(groupSpecifier);
                case EffectsRackType.ViewOptions:
                case EffectsRackType.ViewMiniature:
                case EffectsRackType.ViewProjection:
                    return PublishFile(groupSpecifier, type);
                case EffectsRackType.StreamConfigjs:
                    return RegisterStore(groupSpecifier);
                case EffectsRackType.StreamMemory:
                    return SelectPackage(groupSpecifier);
                case EffectsRackType.WindowMain:
                case EffectsRackType.WindowOptions:
                case EffectsRackType.WindowProperties:
                    return OpenPage(groupSpecifier, type);
                case EffectsRackType.DisposeDialog:
                case EffectsRackType.DisposeAction:
                    return GenerateRegistry(groupSpecifier, type);
                case EffectsRackType.WindowComponent:
                    return InsertWindow(groupSpecifier);
                case EffectsRackType.WorkspaceResource:
                    return RebuildEmulator(groupSpecifier);
                case EffectsRackType.WorkspaceEvent:
                    return CleanClient(groupSpecifier);
                case EffectsRackType.WorkspaceSelection:
                    return SplitSelection(groupSpecifier);
                case EffectsRackType.WorkspaceProject:
                    return SelectXmlFile(groupSpecifier);
                case EffectsRackType.WorkspaceEditor:
                    return JoinImage(groupSpecifier);
                case EffectsRackType.WorkspaceDeployment:
                    return SortContext(groupSpecifier);
                case EffectsRackType.XmlPartition:
                    return EnableCommand(groupSpecifier);
                case EffectsRackType.XmlDatabase:
                case EffectsRackType.XmlConfiguration:
                case EffectsRackType.XmlRepository:
                case EffectsRackType.XmlCommandAssigner:
                case EffectsRackType.XmlWorkspace:
                case EffectsRackType.XmlIconView:
                    return ChangeDatabase(groupSpecifier, type);
                case EffectsRackType.XmlSiteAuthorization:
                    return InsertView(groupSpecifier);
                case EffectsRackType.RegistryDatabase:
                case EffectsRackType.RegistryComponent:
                    return FormatFunction(groupSpecifier, type);
                case EffectsRackType.BuilderScroller:
                    return DeployFile(groupSpecifier);
                case EffectsRackType.CompareDialog:
                    return CloseLine(groupSpecifier);
                case EffectsRackType.DictionaryBlock:
                    return EnableGroup(groupSpecifier);
                case EffectsRackType.ToggleAction:
                    return FreeResource(groupSpecifier);
                case EffectsRackType.SearchFile:
                    return ViewFunction(groupSpecifier);
                case EffectsRackType.SearchPacket:
                    return OpenLine(groupSpecifier);
                case EffectsRackType.ServerProject:
                    return SplitClient(groupSpecifier);
                case EffectsRackType.StudioPanel:
                    return RemovePane(groupSpecifier);
                case EffectsRackType.ViewPanel:
                    return RemoveEditor(groupSpecifier);
                case EffectsRackType.ClaimButton:
                    return CleanBuilder(groupSpecifier);
                case EffectsRackType.ViewForm:
                    return RebuildTeltanex(groupSpecifier);
                case EffectsRackType.CommandView:
                    return PrintNetwork(groupSpecifier);

            }

           
            // This mirrors the null fallback in BuildControlGroup. A type handled there but not
            // here gets a control group with no function group, so callers must check each result
            // on its own.
            return null;

            
        }


        #region EffectsRackType.AllPass

        /// <summary>
        /// The specifier is used only to form the group id; the control names are fixed. A new
        /// group is built on each call.
        /// </summary>
        private static ControlGroup BuildAllPassControlGroup(ControlGroupSpecifier nameToken)
        {
            // The controls are added in a fixed order, giving fifteen entries that match the
            // fifteen function entries in BuildAllPassFunctionGroup. Keep the two lists the same
            // length when adding or removing a control here. Names appear under two prefixes,
            // "FxAllPass." and "FxAllPass.AllPass.", and AllPassSelected is listed under both.
            // These are two distinct control names, not a duplicate. The group id comes from the
            // specifier combined with "FxAllPass", so the same specifier always yields the same id
            // for this effect.
            return new ControlGroup(nameToken.ToControlGroupId("FxAllPass"))
              .AddControl("FxAllPass.AllPassSelected")
              .AddControl("FxAllPass.AllpassFBar")
              .AddControl("FxAllPass.AllpassFDisplay")
              .AddControl("FxAllPass.AllpassQBar")
              .AddControl("FxAllPass.AllpassQDisplay")
              .AddControl("FxAllPass.AllPassOrder")
              .AddControl("FxAllPass.AllPassPhi")
              .AddControl("FxAllPass.AllPass.AllPassInLed")
              .AddControl("FxAllPass.AllPass.AllPassGraphDisplay")
              .AddControl("FxAllPass.AllPass.AllPassSelected")
              .AddControl("FxAllPass.AllPass.AllPassFreqThumb")
              .AddControl("FxAllPass.AllPass.AllPassQThumb")
              .AddControl("FxAllPass.AllPass.AllPassFreq")
              .AddControl("FxAllPass.AllPass.AllPassQ")
              .AddControl("FxAllPass.AllPass.SecondOrderLed");
        }

        /// <summary>
        /// The specifier is used only to form the group id. LedOnId is added as a single argument
        /// and is the only entry without the regularity and number arguments.
        /// </summary>
        private static FunctionGroup BuildAllPassFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // The function list is built in a fixed order, one AddFunction call per entry, giving
            // fifteen entries, the same count as the controls in BuildAllPassControlGroup. Several
            // names repeat with identical arguments: AllPassFreq and AllPassQ four times each,
            // AllPassIn and AllPassTypeSecondOrder twice each. Each repeat is a separate entry, so
            // removing one that looks redundant shortens the list and shifts every later entry up
            // one place. AllPassIn and AllPassPolarity take 0, 0 as their last two arguments,
            // while every other named entry takes 0, 1. Check what those arguments mean before
            // copying an entry to a new position. The group is created as an EffectFunctionGroup
            // tagged with EffectsRackType.AllPass, so it carries its rack type as well as its id.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxAllPassFunctions"), EffectsRackType.AllPass)
                .AddFunction("AllPassIn", AssignerRegularity.Triggered, 0, 0)
                .AddFunction("AllPassFreq", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassFreq", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassTypeSecondOrder", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassPolarity", AssignerRegularity.Triggered, 0, 0)
                .AddFunction("AllPassIn", AssignerRegularity.Triggered, 0, 0)
                .AddFunction("AllPassGraph", AssignerRegularity.Triggered, 0, 1)
                .AddFunction(LedOnId)
                .AddFunction("AllPassFreq", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassFreq", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.Triggered, 0, 1)
                .AddFunction("AllPassTypeSecondOrder", AssignerRegularity.Triggered, 0, 1);
        }

        #endregion EffectsRackType.AllPass

        #endregion Helpers
    }
}
