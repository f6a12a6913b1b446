/*
 * BuilderEditor is an abstract ServerDesigner that builds PartitionEventArgs records for function
 * group slots. BuildFunctionGroups creates one set of static blank entries, shared by every
 * derived instance, the first time it runs. The protected overload pairs CleanView, JoinDialog,
 * FindVector and RemoveView each turn an optional string symbol into a Physical NetworkFunctionId.
 * All of them funnel into InsertGroup. InsertGroup chooses the record type and appends entries in
 * a fixed order, putting wrapperDisposed in every unused position so later entries keep their
 * place.
 */
using PRIRORA.AssignerLib;
using AssignerGroups;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;


namespace FrontPanel.Shared
{
  public abstract class BuilderEditor : ServerDesigner
  {
    /// <summary>
    /// These three static fields are shared by all derived editors. They stay null until
    /// DeleteFunction runs.
    /// </summary>
    private static PartitionEventArgs _blankFxFunction;
    private static PartitionEventArgs _blankFxFunctionSection;
    private static PartitionEventArgs _blankFxFunctionPage;

    protected BuilderEditor() 
    {
    }
    /// <summary>
    /// The static constructor does nothing, so the blank entries are created only by
    /// BuildFunctionGroups.
    /// </summary>
    static BuilderEditor()
    {
    }
    
    /// <summary>
    /// Returns null if no instance has yet run BuildFunctionGroups.
    /// </summary>
    protected static PartitionEventArgs SearchToolbar 
    { 
      get { return _blankFxFunction; } 
    }
    protected static PartitionEventArgs ExitToolbox 
    { 
      get { return _blankFxFunctionSection; } 
    }
    protected static PartitionEventArgs ChangeSelection 
    { 
      get { return _blankFxFunctionPage; } 
    }

    /// <summary>
    /// Only _blankFxFunction is tested. It is the first field DeleteFunction assigns, so after one
    /// successful build every later call on any instance does nothing.
    /// </summary>
    protected override void BuildFunctionGroups()
    {
      if (_blankFxFunction == null)
      {
        DeleteFunction();
      }
    }

    private void DeleteFunction()
    {
            // One AspectSite, built for AssignerRegularity.FxBackplane, supplies all three icons,
            // which are looked up by name.
            AspectSite imageInfo = new AspectSite(AssignerRegularity.FxBackplane);
            _blankFxFunction = new PartitionEventArgs(imageInfo.DeployIcon("BayFPBlankFunctions"));
            _blankFxFunctionSection = new PartitionEventArgs(imageInfo.DeployIcon("BayFPBlankFunctionsSection"));
            // Each new entry is passed to the previous entry's UnregisterAspect: function, then
            // section, then page.
            _blankFxFunction.UnregisterAspect(_blankFxFunctionSection);

            _blankFxFunctionPage = new PartitionEventArgs(imageInfo.DeployIcon("BayFPBlankFunctionsPage"));
            _blankFxFunctionSection.UnregisterAspect(_blankFxFunctionPage);
            // A single blank entry is built once from ServerTypeServerLayout.firstName, and that
            // same object is used for every pass of the loop.
            PartitionEventArgs functionBlank = SplitAspect(PRIRORA.UIConfig.ServerTypeServerLayout.firstName);
            // The bounds run from 1 to 12 inclusive, giving twelve calls. The index itself is not
            // used in the body.
            for (int index = 1; index <= 12; index++)
            {
                _blankFxFunctionPage.UnregisterAspect(functionBlank);
            }
        }

    /// <summary>
    /// The functionSymbol is quoted through SymbolAttribute.QuoteReference and always given the
    /// Physical location. The functionDBLocation argument affects only the control function's
    /// entry, not the main function id.
    /// </summary>
    protected PartitionEventArgs CleanView(FunctionGroupId groupId, string functionSymbol, string controlFunction, AssignerRegularity? functionDBService = null, int? rowIndex = null, int? columnIndex = null, AssignerFunctionLocation functionDBLocation = AssignerFunctionLocation.Physical, string controlSymbol = null, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return CleanView(groupId,
                        new NetworkFunctionId(SymbolAttribute.QuoteReference(functionSymbol), AssignerFunctionLocation.Physical),
                          controlFunction,
                          functionDBService: functionDBService,
                          rowIndex: rowIndex,
                          columnIndex: columnIndex,
                          functionDBLocation: functionDBLocation,
                          controlSymbol: controlSymbol,
                          status: status,
                          bankState: bankState);
    }
    /// <summary>
    /// The call fills only the first control slot and its optional symbol. The second function,
    /// third id, backstop, second symbol and press symbol are passed as null, so each of those
    /// positions gets wrapperDisposed.
    /// </summary>
    protected PartitionEventArgs CleanView(FunctionGroupId groupId, NetworkFunctionId functionId, string controlFunction, AssignerRegularity? functionDBService = null, int? rowIndex = null, int? columnIndex = null, AssignerFunctionLocation functionDBLocation = AssignerFunctionLocation.Physical, string controlSymbol = null, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return InsertGroup(groupId,
                        functionId,
                          controlFunction,
                          null,
                          functionDBService,
                          rowIndex,
                          columnIndex,
                          functionDBLocation,
                          null,
                          null,
                          controlSymbol,
                          null,
                          null,
                          status,
                          bankState);
    }
    /// <summary>
    /// This is the string form of JoinDialog. It only quotes functionSymbol into a Physical
    /// NetworkFunctionId and forwards every other argument by name.
    /// </summary>
    protected PartitionEventArgs JoinDialog(FunctionGroupId groupId, string functionSymbol, string controlFunction, AssignerRegularity? functionDBService = null, int? rowIndex = null, int? columnIndex = null, AssignerFunctionLocation functionDBLocation = AssignerFunctionLocation.Physical, NetworkFunctionId controlSymbol = null, string controlForeground = null, string controlBackground = null, string controlFunctionForeground = null, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return JoinDialog(groupId,
                        new NetworkFunctionId(SymbolAttribute.QuoteReference(functionSymbol), AssignerFunctionLocation.Physical),
                          controlFunction,
                          functionDBService: functionDBService,
                          rowIndex: rowIndex,
                          columnIndex: columnIndex,
                          functionDBLocation: functionDBLocation,
                          controlSymbol: controlSymbol,
                          controlForeground: controlForeground,
                          controlBackground: controlBackground,
                          controlFunctionForeground: controlFunctionForeground,
                          status: status,
                          bankState: bankState);
    }
    /// <summary>
    /// The arguments are forwarded by position. controlFunction goes to InsertGroup's
    /// second-function slot, so the first control pair becomes two fillers. controlSymbol fills the
    /// third-id slot, controlForeground the backstop slot, controlBackground the second-symbol slot
    /// and controlFunctionForeground the press-symbol slot.
    /// </summary>
    protected PartitionEventArgs JoinDialog(FunctionGroupId groupId, NetworkFunctionId functionId, string controlFunction, AssignerRegularity? functionDBService = null, int? rowIndex = null, int? columnIndex = null, AssignerFunctionLocation functionDBLocation = AssignerFunctionLocation.Physical, NetworkFunctionId controlSymbol = null, string controlForeground = null, string controlBackground = null, string controlFunctionForeground = null, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return InsertGroup(groupId,
                        functionId,
                          null,
                          controlFunction,
                          functionDBService,
                          rowIndex,
                          columnIndex,
                          functionDBLocation,
                          controlSymbol,
                          controlForeground,
                          null,
                          controlBackground,
                          controlFunctionForeground,
                          status,
                          bankState);
    }
    /// <summary>
    /// This is the string form of FindVector, forwarding every argument by name after quoting
    /// functionSymbol.
    /// </summary>
    protected PartitionEventArgs FindVector(FunctionGroupId groupId, string functionSymbol, string controlFunction, string secondFunction, AssignerRegularity? functionDBService = null, int? rowIndex = null, int? columnIndex = null, AssignerFunctionLocation functionDBLocation = AssignerFunctionLocation.Physical, NetworkFunctionId thirdFunctionId = null, string backstopFunction = null, string controlSymbol = null, string secondSymbol = null, string pressSymbol = null, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return FindVector(groupId,
                        new NetworkFunctionId(SymbolAttribute.QuoteReference(functionSymbol), AssignerFunctionLocation.Physical),
                          controlFunction,
                          secondFunction,
                          functionDBService: functionDBService,
                          rowIndex: rowIndex,
                          columnIndex: columnIndex,
                          functionDBLocation: functionDBLocation,
                          thirdFunctionId: thirdFunctionId,
                          backstopFunction: backstopFunction,
                          controlSymbol: controlSymbol,
                          secondSymbol: secondSymbol,
                          pressSymbol: pressSymbol,
                          status: status,
                          bankState: bankState);
    }
    /// <summary>
    /// This is the only overload whose parameters map one-to-one onto InsertGroup's, with no slot
    /// left null by design.
    /// </summary>
    protected PartitionEventArgs FindVector(FunctionGroupId groupId, NetworkFunctionId functionId, string controlFunction, string secondFunction, AssignerRegularity? functionDBService = null, int? rowIndex = null, int? columnIndex = null, AssignerFunctionLocation functionDBLocation = AssignerFunctionLocation.Physical, NetworkFunctionId thirdFunctionId = null, string backstopFunction = null, string controlSymbol = null, string secondSymbol = null, string pressSymbol = null, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return InsertGroup(groupId,
                        functionId,
                          controlFunction,
                          secondFunction,
                          functionDBService,
                          rowIndex,
                          columnIndex,
                          functionDBLocation,
                          thirdFunctionId,
                          backstopFunction,
                          controlSymbol,
                          secondSymbol,
                          pressSymbol,
                          status,
                          bankState);
    }
    /// <summary>
    /// The symbol is quoted and given the Physical location, just as in the other string overloads.
    /// </summary>
    protected PartitionEventArgs RemoveView(FunctionGroupId groupId, string functionSymbol, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return RemoveView(groupId, new NetworkFunctionId(SymbolAttribute.QuoteReference(functionSymbol), AssignerFunctionLocation.Physical), status, bankState);
    }
    /// <summary>
    /// The literal 0 converts implicitly to the nullable AssignerRegularity, and the row and column
    /// are 0. Because all three function strings are null, none of these values is passed to
    /// NavigateStream. The record holds only functionId followed by fillers.
    /// </summary>
    protected PartitionEventArgs RemoveView(FunctionGroupId groupId, NetworkFunctionId functionId, AssemblyStream status = null, EffectsRackType? bankState = null)
    {
      return InsertGroup(groupId, functionId, null, null, 0, 0, 0, AssignerFunctionLocation.Physical, null, null, null, null, null, status, bankState);
    }
    /// <summary>
    /// The number of entries depends on the options. There is 1 id, then 2 control entries, 1
    /// second function, 1 third id and 1 second symbol, then the optional press and backstop
    /// entries, then 4 trailing fillers. That gives 11 entries with both options off and 13 with
    /// both on.
    /// </summary>
    private PartitionEventArgs InsertGroup(FunctionGroupId groupId, NetworkFunctionId functionId, string controlFunction, string secondFunction, AssignerRegularity? functionDBService, int? rowIndex, int? columnIndex, AssignerFunctionLocation functionDBLocation, NetworkFunctionId thirdFunctionId, string backstopFunction, string controlSymbol, string secondSymbol, string pressSymbol, AssemblyStream status, EffectsRackType? bankState)
    {
      PartitionEventArgs functionMetaData;

      // status takes precedence. If both status and bankState are supplied, bankState is ignored
      // and a PartitionEventArgsServerLayout is built.
      if (status != null)
      {
        functionMetaData = new PartitionEventArgsServerLayout(groupId, status);
      }
      else if (bankState.HasValue)
      {
        functionMetaData = new SolutionSet(groupId, bankState.Value);
      }
      else
      {
        functionMetaData = new PartitionEventArgs(groupId);
      }
      // The function id is always the first entry.
      functionMetaData.NavigateStream(functionId);
      
      // The control function always takes two positions, the function and then its symbol. When it
      // is absent, two fillers keep every later entry at the same offset.
      if (controlFunction != null)
      {
        functionMetaData.NavigateStream(controlFunction, functionDBService, rowIndex, columnIndex, functionDBLocation);
        // controlSymbol is used only when controlFunction is present. Otherwise it is dropped
        // without effect.
        functionMetaData.NavigateStream(controlSymbol == null ? wrapperDisposed : SymbolAttribute.QuoteReference(controlSymbol));
      }
      else
      {
        functionMetaData.NavigateStream(wrapperDisposed);
        functionMetaData.NavigateStream(wrapperDisposed);
      }
      // The second function uses the same service, row, column and location arguments as the
      // control function.
      if (secondFunction != null)
      {
        functionMetaData.NavigateStream(secondFunction, functionDBService, rowIndex, columnIndex, functionDBLocation);
      }
      else
      {
        functionMetaData.NavigateStream(wrapperDisposed);
      }
      functionMetaData.NavigateStream(thirdFunctionId ?? wrapperDisposed);
      if (secondSymbol == null)
      {
        functionMetaData.NavigateStream(wrapperDisposed);
      }
      else
      {
        functionMetaData.NavigateStream(SymbolAttribute.QuoteReference(secondSymbol));
      }
      // The press-symbol position exists only when HasFunctionPanelGroupEncoderPressLabels is set.
      // Readers of the record must apply the same option, or every later entry shifts by one.
      if (Options.Options.HasFunctionPanelGroupEncoderPressLabels)
      {
        if (pressSymbol == null)
        {
          functionMetaData.NavigateStream(wrapperDisposed);
        }
        else
        {
          functionMetaData.NavigateStream(SymbolAttribute.QuoteReference(pressSymbol));
        }
      }
      // Likewise, the backstop position is added only when HasBackstopPfl is set. Otherwise the
      // four trailing fillers follow directly.
      if (Options.Options.HasBackstopPfl)
      {
        if (backstopFunction != null)
        {
          functionMetaData.NavigateStream(backstopFunction, functionDBService, rowIndex, columnIndex, functionDBLocation);
        }
        else
        {
          functionMetaData.NavigateStream(wrapperDisposed);
        }
      }
      // Four fillers are always appended, whatever arguments were given.
      functionMetaData.NavigateStream(wrapperDisposed);
      functionMetaData.NavigateStream(wrapperDisposed);
      functionMetaData.NavigateStream(wrapperDisposed);
      functionMetaData.NavigateStream(wrapperDisposed);

      return functionMetaData;
    }
  }
}
