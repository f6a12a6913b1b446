using System;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Serves as base implementation of message routing stages.
   /// </summary>
   /// <typeparam name="TRequest">
   ///    The message type which will be routed.
   /// </typeparam>
   /// <typeparam name="TResponse">
   ///    The response type to generate.
   /// </typeparam>
   internal abstract class RouteStage<TRequest, TResponse> : RoutingStage<TRequest, TResponse> where TRequest : class, StreamSerializerAspectToken where TResponse : class, StreamSerializerAspectToken
   {
      /// <summary>
      ///    Instantiates a new instance used for routing messages into
      ///    responses.
      /// </summary>
      protected RouteStage(PRIRORA.SolraLor.Signals signals) : base(signals) {}

      /// <summary>
      ///    Throws an exception as this conversion service is unavailable.
      /// </summary>
      /// <exception cref="NotSupportedException">
      ///    Always thrown.
      /// </exception>
      public override ConversionService<TRequest> RequestConversion { get { throw new NotSupportedException(); } }

      /// <summary>
      ///    Throws an exception as this conversion service is unavailable.
      /// </summary>
      /// <exception cref="NotSupportedException">
      ///    Always thrown.
      /// </exception>
      public override ConversionService<TResponse> ResponseConversion { get { throw new NotSupportedException(); } }
   }
}
