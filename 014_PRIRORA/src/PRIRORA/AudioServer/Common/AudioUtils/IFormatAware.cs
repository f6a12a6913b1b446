using System;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// Says why a format changed, so listeners can decide whether memory allocation must be redone.
    /// </summary>
    public enum FormatChangeType
    {
        /// <summary>
        /// The type of change is unknown.
        /// </summary>
        Unknown,
        
        /// <summary>
        /// A new format has been provided.
        /// </summary>
        SetFormat,
        
        /// <summary>
        /// The existing format was rebuilt due to an upstream format change.
        /// </summary>
        ReFormat,
        
        /// <summary>
        /// The format was set during a load operation.
        /// </summary>
        Load,
        
        /// <summary>
        /// The format was set during the first initialisation.
        /// </summary>
        Init,
        
        /// <summary>
        /// The format collection changed but the format was unaffected.
        /// </summary>
        DspAllocation
    }

    /// <summary>
    /// Describes an interface for a generic function that determines its format
    /// by its own processing, such that it can inform the disaggregation by its
    /// enclosing audio path.
    /// </summary>
    public interface IFormatAware
    {
        /// <summary>
        /// Returns the format this function decides for itself from its own processing.
        /// </summary>
        Format GetFormat();
        /// <summary>
        /// Number of legs in the format this function reports.
        /// </summary>
        int NumLegs { get; }
        
        /// <summary>
        /// The format changed. The parent can request a format update if memory allocation is affected.
        /// </summary>
        event Action<FormatChangeType> FormatChangedEvent;
    }

    /// <summary>
    /// Describes an interface for a generic function that determines its format
    /// by its own processing, such that it can inform the disaggregation by its
    /// enclosing audio path.
    /// </summary>
    public interface IFormatComponentAware
    {
        /// <summary>
        /// Returns the single format component.
        /// </summary>
        FormatComponent GetFormatComponent();
        
        /// <summary>
        /// The leg this single component occupies within its enclosing format.
        /// </summary>
        int GetLegNumber();

        /// <summary>
        /// Raised when the component changes; it carries no change type, unlike FormatChangedEvent.
        /// </summary>
        event Action FormatComponentChangedEvent;
    }

    /// <summary>
    /// Exposes the format-aware part of an object that has one.
    /// </summary>
    public interface IHasFormatAware
    {
        IFormatAware FormatAware { get; }
    }

    public interface IHasFormatComponentAware
    {
        IFormatComponentAware FormatComponentAware { get; }
    }
}
