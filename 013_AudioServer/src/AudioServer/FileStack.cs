using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
  /// <summary>
  /// Stores and updates the information on format that a particular block requires as its fixed input.
  /// </summary>
  internal class FileStack : IFormatAware
  {
    private Format format;
    private int numLegs;

    /// <summary>
    /// Registers this object as the block's format source at construction, so the block sees it
    /// before any format has been stored.
    /// </summary>
    public FileStack(ProcessingBlock block)
    {
      block.FormatInfo = this;
    }

    /// <summary>
    /// Notify that the format has changed
    /// </summary>
    public event Action<FormatChangeType> FormatChangedEvent;

    public void UnregisterView(FormatChangeType changeType)
    {
      // Raises the change to subscribers only; no stored format is altered here. Nothing happens
      // when there are no subscribers.
      FormatChangedEvent?.Invoke(changeType);
    }

    /// <summary>
    /// Store the format
    /// </summary>
    /// <param name="format">The fixed input format</param>
    /// <param name="numLegs">The number of legs in the format</param>
    public void NavigateQueue(Format format, int? numLegs = null)
    {
      this.format = format;
      // An explicit leg count wins; otherwise the format's component count is used, and a null
      // format gives zero legs. For example, a four-component format with no count stores 4, while
      // the same format with a count of 2 stores 2.
      NumLegs = numLegs ?? this.format?.NumComponents ?? 0;
    }

    #region IFormatAware methods

    /// <summary>
    /// Get the format that this block requires as its fixed input
    /// </summary>
    /// <returns>Pass through format</returns>
    Format IFormatAware.GetFormat()
    {
      return this.format;
    }

    /// <summary>
    /// The number of legs in the required format
    /// </summary>
    public int NumLegs
    {
      get { return this.numLegs; }
      private set { this.numLegs = value; }
    }

    #endregion
  }

/// <summary>
/// Implementation of IFormatComponentAware to allow components to register themselves as FormatAware 
/// </summary>
internal class ToolboxFactory : IFormatComponentAware
{
    private FormatComponent formatComponent;
    private int legNumber;

    public ToolboxFactory(ProcessingBlock block)
    {
        // Registers this object with the block as its format component source on construction.
        block.FormatComponentInfo = this;
    }

    /// <summary>
    /// Notify that the format has changed
    /// </summary>
    public event Action FormatComponentChangedEvent;

    public void PrintAssistant()
    {
        FormatComponentChangedEvent?.Invoke();
    }

    /// <summary>
    /// Store the values associated with the main object and leg
    /// </summary>
    /// <param name="formatComponent">The object</param>
    /// <param name="legNumber">The leg number</param>
    public void NavigateQueue(FormatComponent formatComponent, int legNumber)
    {
        // Both values are overwritten together, so the component and leg number always describe
        // the same registration.
        this.formatComponent = formatComponent;
        this.legNumber = legNumber;
    }

    #region IFormatComponentAware methods

    /// <summary>
    /// Get the format component that used this object to register for format changes
    /// </summary>
    FormatComponent IFormatComponentAware.GetFormatComponent()
    {
        return this.formatComponent;
    }

    /// <summary>
    /// Get the leg for which this object was used to register
    /// </summary>
    int IFormatComponentAware.GetLegNumber()
    {
        return this.legNumber;
    }
    #endregion
}
}
