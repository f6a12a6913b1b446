/*
 * Holds a local copy of a set of processing parameters and pushes each change through a
 * DatabaseAttribute. CheckProject loads the defaults and takes both integer inputs from the
 * attribute's ExitDatabase. Each property setter hands its ConfigScope key, the new value and the
 * backing field to one of the attribute's typed calls: ConnectPane for bools, PrintToolbar for
 * ints, SelectNode for floats and CloneResource for the two enums. The field is passed as an out
 * argument, so the getter returns whatever that call assigns, which need not be the value given.
 * Only FormatLine alters the value before passing it on.
 */
#region Using Directives

using System;

using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen;

#endregion // Using Directives


namespace AudioEngine
{
	  public class ConnectionResolver : DirectoryContext
	  {
		    #region Class Data

		    /// <summary>
		    /// Every setter writes through this attribute. It is readonly and set once in the
		    /// constructor, so it is never replaced.
		    /// </summary>
		    private readonly DatabaseAttribute captionHeader;

		    bool idHandle;  // enabled
		    bool currentFilter;   // kenNob
		    int childKeywords;    // thresholdId
		    int timerInitialized;  // ratioId
		    bool uriList;   // kenNobExpand
		    bool previousLog;   // slowMedium
		    XmlFileOptions propStoreSet;   // type
		    float queryLength; // attackTC
		    float colorDisposed;    // releaseTC
		    AssistantDesigner pathHeader; // objectType
		    float containerID; // thresholdLevel
		    float parentManager; // ratioLevel
		    float optionsCollection;  // gainLevel
		    float parentData; // doubleMicSplence
		    float nodeDisposed;
		    float logPosition;
		    float variableSet;

		    #endregion // Class Data


		    #region Constructors


		    /// <summary>
		    /// Only stores the attribute. The fields keep their zero values until CheckProject is
		    /// called, because the constructor does not call it.
		    /// </summary>
		    public ConnectionResolver( DatabaseAttribute XmlNode )
		    {
			      captionHeader = XmlNode;
		    }

		    /// <summary>
		    /// Resets the cached fields directly without going through the setters, so no
		    /// DatabaseAttribute call is made here. The attribute is only read for ExitDatabase.
		    /// </summary>
		    internal void CheckProject()
		    {
			      idHandle = false;	// enabled
			      currentFilter = false;	// kenNob
			      childKeywords = captionHeader.ExitDatabase;	// thresholdId
			      // Both integer inputs start on the same number: for example, an ExitDatabase of
			      // 4 gives 4 to childKeywords and to timerInitialized.
			      timerInitialized = childKeywords;	// ratioId
			      uriList = false;	// kenNobExpand
			      previousLog = false;	// slowMedium
			      propStoreSet = XmlFileOptions.syncObjectCache;	// type
			      queryLength = (float)1000.0;	// attackTC
			      colorDisposed = (float)1.0;	// releaseTC
			      pathHeader = AssistantDesigner.nextPropStore;	// objectType
			      containerID = (float)0.0;	// thresholdLevel
			      parentManager = (float)1.0;	// ratioLevel
			      optionsCollection = (float)3.0;	// gainLevel
			      parentData = (float)10.0;	// doubleMicSplence
			      nodeDisposed = (float)0.0;
			      logPosition = (float)100.0;
			      variableSet = (float)0.0;

		    }

		    #endregion // Constructors


		    #region Properties

		    // Gate Enable
		    public bool FormatForm
		    {
			      get { return idHandle; }
			      // The out argument lets ConnectPane decide what idHandle holds after the write.
			      // The other setters follow the same pattern, each with its own key and typed
			      // call.
			      set { captionHeader.ConnectPane( ConfigScope.firstKeywords, value, out idHandle ); }
		    }


		    // Key in
		    public bool PrintStream
		    {
			      get { return currentFilter; }
			      set { captionHeader.ConnectPane( ConfigScope.handlerDisposed, value, out currentFilter ); }
		    }


		    // LeftInput
		    public int ExitPackage
		    {
			      get { return childKeywords; }
			      set { captionHeader.PrintToolbar( ConfigScope.idHandle, value, out childKeywords ); }
		    }


		    // RightInput
		    public int IncreaseLine
		    {
			      get { return timerInitialized; }
			      set { captionHeader.PrintToolbar( ConfigScope.line, value, out timerInitialized ); }
		    }


		    // SlewDown
		    public bool QuoteDevice
		    {
			      get { return uriList; }
			      set { captionHeader.ConnectPane( ConfigScope.queryInstance, value, out uriList ); }
		    }


		    // Limit
		    public bool TestDeployment
		    {
			      get { return previousLog; }
			      set { captionHeader.ConnectPane( ConfigScope.lastReason, value, out previousLog ); }
		    }


		    // Type
		    public XmlFileOptions ConnectWindow
		    {
			      get { return propStoreSet; }
			      // CloneResource is generic over the enum type, so the same call serves
			      // XmlFileOptions here and AssistantDesigner in JoinConfig.
			      set { captionHeader.CloneResource<XmlFileOptions>( ConfigScope.lastWrapper, value, out propStoreSet ); }
		    }


		    // Compress
		    public float UnregisterNode
		    {
			      get { return queryLength; }
			      set { captionHeader.SelectNode( ConfigScope.urlMap, value, out queryLength ); }
		    }
		    public float OpenWindow
		    {
			      get { return colorDisposed; }
			      set { captionHeader.SelectNode( ConfigScope.parentSyncObject, value, out colorDisposed ); }
		    }

		    // Source
		    public AssistantDesigner JoinConfig
		    {
			      get { return pathHeader; }
			      set { captionHeader.CloneResource<AssistantDesigner>( ConfigScope.colorLength, value, out pathHeader ); }
		    }

		    // Threshold
		    public float ShowCondition
		    {
			      get { return containerID; }
			      set { captionHeader.SelectNode( ConfigScope.syncObjectCollection, value, out containerID ); }
		    }
		    // Ratio
		    public float NavigateSolution
		    {
			      get { return parentManager; }
			      set { captionHeader.SelectNode( ConfigScope.keywordsMap, value, out parentManager ); }
		    }
		    // Gain
		    public float FormatLine
		    {
			      get { return optionsCollection; }
			      // Values below 0.01 are raised to 0.01 before the call, so 0 or -5 is passed as
			      // 0.01 while 0.5 passes unchanged. The field then takes whatever SelectNode
			      // assigns.
			      set { captionHeader.SelectNode( ConfigScope.managerToken, (value < (float)0.01) ? (float)0.01 : value, out optionsCollection ); }
		    }

		    public float BuildPlugin
		    {
			      get { return parentData; }
			      set { captionHeader.SelectNode( ConfigScope.messageMap, value, out parentData ); }
		    }

		    public float SplitStub
		    {
			      get { return nodeDisposed; }
			      set { captionHeader.SelectNode( ConfigScope.valuesCache, value, out nodeDisposed ); }
		    }

		    public float ListDrive
		    {
			      get { return logPosition; }
			      set { captionHeader.SelectNode( ConfigScope.cancelToken, value, out logPosition ); }
		    }

		    public float SaveCondition
		    {
			      get { return variableSet; }
			      set { captionHeader.SelectNode( ConfigScope.wrapperPosition, value, out variableSet ); }
		    }
		    #endregion // Properties

	  }
}
