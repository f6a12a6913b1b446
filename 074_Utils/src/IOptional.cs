namespace PRIRORA.UtilsLib
{
	using System;

	/// <summary>
	/// Wraps an instance that may be absent.
	/// </summary>
	/// <typeparam name="T">wrapped type.</typeparam>
	public interface IOptional<out T>
		where T : class
	{
		/// <summary>
		/// Do something on non-null instance.
		/// </summary>
		/// <param name="action">action to invoke.</param>
		/// <returns>whether the action was invoked.</returns>
		bool IfPresent(Action<T> action);

		/// <summary>
		/// Provide functor on non-null instance.
		/// </summary>
		/// <param name="functor">functor to invoke.</param>
		/// <typeparam name="TResult">functor return type.</typeparam>
		/// <returns>functor result.</returns>
		TResult IfPresent<TResult>(Func<T, TResult> functor);
	}
}
