using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Represents a translation stage.
   /// </summary>
   /// <typeparam name="TRequest">
   ///    The type of messages.
   /// </typeparam>
   /// <typeparam name="TResponse">
   ///    The type of responses.
   /// </typeparam>
   public abstract class RoutingStage<TRequest, TResponse> where TRequest : class, StreamSerializerAspectToken where TResponse : class, StreamSerializerAspectToken
   {
      /// <summary>
      /// Stored exactly as given and never replaced; subclasses and callers read it through the
      /// Signals property.
      /// </summary>
      private readonly Signals signals;
      
      /// <summary>
      ///    Instantiates a new instance of the
      ///    <see
      ///       cref="RoutingStage{TRequest,TResponse}" />
      ///    class.
      /// </summary>
      /// <param name="signals">
      ///    The signal handler used for subscription handling.
      /// </param>
      protected RoutingStage(Signals signals) { this.signals = signals; }

      /// <summary>
      ///    Gets the conversion service used for translating messages into
      ///    responses.
      /// </summary>
      /// <value>
      ///    The conversion service used by this instance.
      /// </value>
      public abstract ConversionService<TRequest> RequestConversion { get; }

      /// <summary>
      ///    Gets the conversion service used for translating responses into
      ///    messages.
      /// </summary>
      /// <value>
      ///    The conversion service used by this instance.
      /// </value>
      public abstract ConversionService<TResponse> ResponseConversion { get; }

      /// <summary>
      ///    Returns the signal handler used for subscription handling.
      /// </summary>
      /// <value>
      ///    The signal handler used by this instance.
      /// </value>
      public Signals Signals { get { return signals; } }
   }
}
