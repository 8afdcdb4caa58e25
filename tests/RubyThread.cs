using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

/// <summary>
/// Ruby must be called from the thread that started it: the tests hand their Ruby work to one thread.
/// </summary>
static class RubyThread
{
	static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

	static RubyThread()
	{
		Thread thread = new Thread(() => { foreach (Action action in Work.GetConsumingEnumerable()) action(); }, 64 << 20);
		thread.IsBackground = true;
		thread.Start();
	}

	public static void Run(Action action)
	{
		Exception error = null;
		using (ManualResetEventSlim done = new ManualResetEventSlim())
		{
			Work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
			done.Wait();
		}
		if (error != null)
			ExceptionDispatchInfo.Capture(error).Throw();
	}
}
