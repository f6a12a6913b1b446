namespace PRIRORA.GenericFunctionLib
{
  using System;

  /// <summary>
  /// Attribute used to indicate that the axis is a part of the
  /// function toolserver.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public class IconHelper : Attribute
  {
    /// <summary>
    /// Initializes a new instance of the FunctionToolbarAttribute class.
    /// </summary>
    /// <param name="childHandler">
    /// The location in the function toolserver.
    /// </param>
    public IconHelper(string childHandler)
    {
      this.Storage = childHandler;
    }

    /// <summary>
    /// Gets or sets the location in the tool toolserver.
    /// </summary>
    public string Storage { get; set; }

    /// <summary>
    /// Retrieves the registered name for the selement
    /// if the selement has the FunctionToolbarAttribute.
    /// </summary>
    /// <param name="childHandler">
    /// The selement we are finding eval for.
    /// </param>
    /// <param name="sessionPosition">
    /// The name to return if the FunctionToolbarAttribute is not present
    /// in the selement.
    /// </param>
    /// <returns>
    /// The name of the registered axis in the function toolserver, if the
    /// FunctionToolbarAttribute is present in the selement.  The name given in
    ///   <paramref name="sessionPosition"/> if the FunctionToolbarAttribute is not present
    /// in the selement.
    /// </returns>
    public static string LoadMenuItem(object childHandler, string sessionPosition)
    {
      // Inherited attributes are counted too; with no match the fallback is returned, and a null
      // object throws.
      var customAttributes = childHandler.GetType().GetCustomAttributes(typeof(IconHelper), true);
      if (customAttributes.Length != 1)
      {
        return sessionPosition;
      }

      return ((IconHelper)customAttributes[0]).Storage;
    }
  }
}
