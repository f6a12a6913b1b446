/*
 * Caches a set of processing parameters and forwards every change through a DatabaseAttribute, in
 * the same shape as ConnectionResolver but with its own ConfigScope keys. CheckProject writes the
 * defaults straight into the fields and reads only ExitDatabase from the attribute, using it for
 * both integer inputs. Each setter passes its key, the new value and the backing field as an out
 * argument to ConnectPane, PrintToolbar, SelectNode or CloneResource, depending on the field's
 * type. The getter then returns what that call assigned. Compared with ConnectionResolver, it adds
 * two switches and two floats and has no AssistantDesigner field and no variableSet.
 */
#region Using Directives

using System;

using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen;

#endregion // Using Directives


namespace AudioEngine
{
	  public class DomainInfo : DirectoryContext
	  {
		    #region Class Data

		    /// <summary>
		    /// Readonly and set once in the constructor. Every setter writes through it, so it must
		    /// not be null when a property is assigned.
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
		    bool messageCount;	// outputEnabled
		    bool categoryAvailable;	// autoGain
		    float containerID; // thresholdLevel
		    float parentManager; // ratioLevel
		    float optionsCollection;  // gainLevel
		    float userDataCollection;	// gainUp/Down
		    float parentData; // doubleMicSplence
		    float nodeDisposed;
		    float logPosition;
		    float filterCount;

		    #endregion // Class Data


		    #region Constructors


		    /// <summary>
		    /// The fields stay at their zero values until CheckProject is called, because the
		    /// constructor does not call it.
		    /// </summary>
		    public DomainInfo( DatabaseAttribute XmlNode )
		    {
			      captionHeader = XmlNode;
		    }

		    /// <summary>
		    /// Only the fields change here; no setter runs, so nothing is passed through the
		    /// attribute. filterCount starts at 3.0, the same default as optionsCollection.
		    /// </summary>
		    internal void CheckProject()
		    {
			      idHandle = false;	// enabled
			      currentFilter = false;	// kenNob
			      childKeywords = captionHeader.ExitDatabase;	// thresholdId
			      // Both inputs take the attribute's ExitDatabase, so a value of 7 gives 7 to
			      // childKeywords and to timerInitialized.
			      timerInitialized = childKeywords;	// ratioId
			      uriList = false;	// kenNobExpand
			      previousLog = false;	// slowMedium
			      propStoreSet = XmlFileOptions.syncObjectCache;	// type
			      queryLength = (float)1000.0;	// attackTC
			      colorDisposed = (float)1.0;	// releaseTC
			      messageCount = false;	// outputEnabled
			      categoryAvailable = false;	// autoGain
			      containerID = (float)0.0;	// thresholdLevel
			      parentManager = (float)1.0;	// ratioLevel
			      optionsCollection = (float)3.0;	// gainLevel
			      parentData = (float)10.0;	// doubleMicSplence
			      nodeDisposed = (float)0.0;
			      logPosition = (float)100.0;
			      filterCount = (float)3.0;

		    }

		    #endregion // Constructors


		    #region Properties

		    // Gate Enable
		    public bool FormatForm
		    {
			      get { return idHandle; }
			      set { captionHeader.ConnectPane( ConfigScope.windowHandle, value, out idHandle ); }
		    }


		    // Key in
		    public bool PrintStream
		    {
			      get { return currentFilter; }
			      set { captionHeader.ConnectPane( ConfigScope.sessionHeader, value, out currentFilter ); }
		    }


		    // LeftInput
		    public int ExitPackage
		    {
			      get { return childKeywords; }
			      set { captionHeader.PrintToolbar( ConfigScope.variableInitialized, value, out childKeywords ); }
		    }


		    // RightInput
		    public int IncreaseLine
		    {
			      get { return timerInitialized; }
			      set { captionHeader.PrintToolbar( ConfigScope.addressInitialized, value, out timerInitialized ); }
		    }


		    // SlewDown
		    public bool QuoteDevice
		    {
			      get { return uriList; }
			      set { captionHeader.ConnectPane( ConfigScope.captionCount, value, out uriList ); }
		    }


		    // Limit
		    public bool TestDeployment
		    {
			      get { return previousLog; }
			      set { captionHeader.ConnectPane( ConfigScope.urlList, value, out previousLog ); }
		    }


		    // Type
		    public XmlFileOptions ConnectWindow
		    {
			      get { return propStoreSet; }
			      // CloneResource is typed by the enum, so the XmlFileOptions value is passed
			      // through without a cast.
			      set { captionHeader.CloneResource<XmlFileOptions>( ConfigScope.rootSession, value, out propStoreSet ); }
		    }


		    // Compress
		    public float UnregisterNode
		    {
			      get { return queryLength; }
			      set { captionHeader.SelectNode( ConfigScope.dataDisposed, value, out queryLength ); }
		    }
		    public float OpenWindow
		    {
			      get { return colorDisposed; }
			      set { captionHeader.SelectNode( ConfigScope.parentFilter, value, out colorDisposed ); }
		    }

		    // Gate?
		    public bool ClearTreeNode
		    {
			      get { return messageCount; }
			      // This bool switch goes through ConnectPane like the others, under the
			      // outputEnabled key, so the field holds what ConnectPane writes back.
			      set { captionHeader.ConnectPane( ConfigScope.outputEnabled, value, out messageCount ); }
		    }

		    // Source
		    public bool ListLine
		    {
			      get { return categoryAvailable; }
			      set { captionHeader.ConnectPane( ConfigScope.currentColor, value, out categoryAvailable ); }
		    }

		    // Threshold
		    public float ShowCondition
		    {
			      get { return containerID; }
			      set { captionHeader.SelectNode( ConfigScope.namesID, value, out containerID ); }
		    }
		    // Ratio
		    public float NavigateSolution
		    {
			      get { return parentManager; }
			      set { captionHeader.SelectNode( ConfigScope.handlerLength, value, out parentManager ); }
		    }
		    // Gain
		    public float FormatLine
		    {
			      get { return optionsCollection; }
			      // Any value below 0.01 is raised to 0.01 before SelectNode, so 0.002 is passed
			      // as 0.01 and 2.5 passes unchanged. No other property in this class bounds its
			      // value.
			      set { captionHeader.SelectNode( ConfigScope.currentLock, (value < (float)0.01) ? (float)0.01 : value, out optionsCollection ); }
		    }

		    // Gain Up/Down
		    public float ClonePackage
		    {
			      get { return userDataCollection; }
			      // Unlike FormatLine, this setter passes its value unchanged, so zero or negative
			      // values reach SelectNode as given.
			      set { captionHeader.SelectNode( ConfigScope.currentPath, value, out userDataCollection ); }
		    }

		    // Doublemic Splence
		    public float BuildPlugin
		    {
			      get { return parentData; }
			      set { captionHeader.SelectNode( ConfigScope.parentQuery, value, out parentData ); }
		    }

		    public float SplitStub
		    {
			      get { return nodeDisposed; }
			      set { captionHeader.SelectNode( ConfigScope.queryDisposed, value, out nodeDisposed ); }
		    }

		    // Limit
		    public float ListDrive
		    {
			      get { return logPosition; }
			      set { captionHeader.SelectNode( ConfigScope.messageInitialized, value, out logPosition ); }
		    }

		    public float DisposeConnection
		    {
			      get { return filterCount; }
			      set { captionHeader.SelectNode( ConfigScope.optionsList, value, out filterCount ); }
		    }

		    #endregion // Properties

	  }
}
