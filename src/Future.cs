/*
 * A one-shot result slot that a worker thread fills and the main thread polls through IsDone.
 */
using System;

public interface IFuture
{
	bool IsDone { get; }
}

public class Future<T> : IFuture 
{
	T        result;
	Exception exception;
	/// <summary>
	/// Volatile, so a thread polling IsDone sees the worker's write.
	/// </summary>
	volatile bool isDone;

	public Future () { }

	public bool IsDone { get { return isDone; } }

	internal void SetResult (T result) { this.result = result; }
	internal void SetException (Exception e) { exception = e; }
	/// <summary>
	/// Call this after SetResult, so that a reader who sees IsDone true also sees the result.
	/// </summary>
	internal void SetDone () { this.isDone = true; }

	/// <summary>
	/// Blocks until SetDone, sleeping 1 ms per check, then throws any stored exception instead of
	/// returning.
	/// </summary>
	public T GetResult ()
	{
		while (! IsDone) {
			System.Threading.Thread.Sleep (1);
		}
		if (exception != null)
			throw exception;
		return result;
	}
} 
