/*
 * An XmlFileConverter whose prepare data is a RestrictedRealPrepareEventArgs. CollatePrepareData
 * creates that object or reuses it. When message holds a BitmapStream, it copies that stream's
 * ValidValues into the object. It then runs the base preparation.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
  public class LineManager : XmlFileConverter
  {
    private readonly BitmapStream message;

    /// <summary>
    /// Arguments map one to one onto the base constructor. With firstName false and both NaN
    /// defaults kept, the base takes a shared cached settings object instead of a private one.
    /// </summary>
    public LineManager(FunctionId nextPropStore, DisplayAs syncObjectCache, string[] activeManager, AssistantQueue
      wrapperDisposed, bool firstName = false, ScaleType filterInitialized = ScaleType.Linear, double
      timerInstance = Double.NaN, double firstKeywords = Double.NaN,
      double outputLength = 1, DisplayUnits handlerDisposed = DisplayUnits.Real):
      base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName,
      filterInitialized, timerInstance, firstKeywords, outputLength, handlerDisposed)
    {
    }

    public LineManager(string nextPropStore, AssignerRegularity
      syncObjectCache, int activeManager, int wrapperDisposed, DisplayAs
      firstName, string[] filterInitialized, AssistantQueue timerInstance,
        bool firstKeywords = false, ScaleType outputLength = ScaleType.Linear,
        double handlerDisposed = Double.NaN, double lastUri = Double.NaN,
        double idHandle = 1, DisplayUnits nextLock = DisplayUnits.Real) :
        this(new FunctionId(nextPropStore, syncObjectCache, activeManager,
          wrapperDisposed), firstName, filterInitialized, timerInstance,
          firstKeywords, outputLength, handlerDisposed, lastUri, idHandle, nextLock)
    {
      // The cast yields null when the AssistantQueue is not a BitmapStream; CollatePrepareData
      // then leaves ValidValues untouched.
      message = timerInstance as BitmapStream;
    }

    protected override void CollatePrepareData()
    {
      var syncObjectCache = PrepareData as RestrictedRealPrepareEventArgs;

      if (syncObjectCache == null)
      {
        syncObjectCache = new RestrictedRealPrepareEventArgs();
        // Storing the new object back in PrepareData means later calls and the base preparation
        // work on the same instance.
        PrepareData = syncObjectCache;
      }

      if(message != null)
        syncObjectCache.ValidValues = message.ValidValues;

      base.CollatePrepareData();
    }

  }
}
