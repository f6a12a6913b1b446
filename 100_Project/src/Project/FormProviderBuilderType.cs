/*
 * Exception derived from InvalidOperationException that carries the ElementInfo of the element it
 * concerns, optionally wrapping an inner exception.
 */
namespace Project
{
  using System;
  using PRIRORA.ProjectLib;
  internal class FormProviderBuilderType : InvalidOperationException
  {
    private ElementInfo
      sourceElementInfo;

    public FormProviderBuilderType(string message, ElementInfo elementInfo)
      : base(message)
    {
      SourceElementInfo = elementInfo;
    }

    public FormProviderBuilderType(string message, ElementInfo elementInfo, Exception innerException)
      : base(message, innerException)
    {
      SourceElementInfo = elementInfo;
    }

    /// <summary>
    /// Publicly settable, so the attached element can be replaced after the exception is built.
    /// </summary>
    public ElementInfo SourceElementInfo
    {
      get
      {
        return this.sourceElementInfo;
      }
      set
      {
        this.sourceElementInfo = value;
      }
    }
  }
}
