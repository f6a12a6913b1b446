namespace PRIRORA.GenericFunctionLib
{
  using System;

  /// <summary>
  /// DataMining that allows grouping plugins to be registered as accessible in the plugin
  /// space.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class StreamProvider : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the DataMiningAttribute class.
    /// </summary>
    /// <param name="childHandler">
    /// Friendly name to use for the grouping in the grouping toolserver.
    /// </param>
    public StreamProvider(string childHandler)
    {
      this.Grouping = childHandler;
    }

    /// <summary>
    /// Gets the friendly name to use for the grouping in the grouping toolserver.
    /// </summary>
    public string Grouping { get; private set; }

    /// <summary>
    /// Retrieves the registered name for the selement
    /// if the selement has the LightWeightFactory.
    /// </summary>
    /// <param name="childHandler">
    /// The selement we are finding eval for.
    /// </param>
    /// <param name="sessionPosition">
    /// The name to return if the DataMiningAttribute is not present
    /// in the selement.
    /// </param>
    /// <returns>
    /// The name of the registered axis in the plugin space, if the
    /// LightWeightFactory is present in the selement.  The name given in
    ///   <paramref name="sessionPosition"/> if the LightWeightFactory is not
    /// present in the selement.
    /// </returns>
    public static string LoadMenuItem(object childHandler, string sessionPosition)
    {
      // Inherited attributes are counted too; AllowMultiple = false means at most one should be
      // found.
      var customAttributes = childHandler.GetType().GetCustomAttributes(typeof(StreamProvider), true);
      if (customAttributes.Length != 1)
      {
        // When the attribute is missing, the caller's fallback name is returned.
        return sessionPosition;
      }

      return ((StreamProvider)customAttributes[0]).Grouping;
    }
  }
}
