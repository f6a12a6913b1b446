/*
 * Declares two delegates, each taking one Request-derived request and returning nothing.
 */
namespace SolteRen
{
    public delegate void RequestCallback<TRequest>(TRequest request) where TRequest: Request;
    public delegate void ValueRequestCallback<TRequest>(TRequest request) where TRequest: Request;
}
