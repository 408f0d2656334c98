using TorleLix.Exceptions;

namespace TorleLix.Common;

/// <summary>
///     Provides helpers to create and manage worker <see cref="Thread" /> instances,
///     including uniqueness by name and cancellation support for tracked threads.
/// </summary>
public static class ThreadManager
{
    /// <summary>
    /// Every access in this class locks on this list instance. Only threads created with a
    /// name-conflict flag are registered.
    /// </summary>
    public static List<ThreadCancellationTokenSourcePair> Threads { get; set; } = [];

    public static bool IsDesignerMode => false;

    /// <summary>
    ///     Creates a new thread that runs the provided delegate with a cancellation token.
    /// </summary>
    /// <param name="act">
    ///     The action to execute. The action can observe the provided <see cref="CancellationToken"/> for cooperative cancellation.
    /// </param>
    /// <param name="name">Thread name. If empty, a numbered name will be generated.</param>
    /// <param name="quitIfSameExists">
    ///     If <c>true</c>, no new thread will be created when a thread with the same name already exists and is alive.
    /// </param>
    /// <param name="quitOtherIfSameExists">
    ///     If <c>true</c>, any existing thread with the same name will be signaled for cancellation before starting a new one.
    /// </param>
    /// <returns>
    ///     The newly created (but not yet started) <see cref="Thread" />, or <c>null</c> if a thread with the same name
    ///     is still alive and no new thread should be created.
    /// </returns>
    public static Thread NewThread(Action<CancellationToken> act, string name, bool quitIfSameExists = false, bool quitOtherIfSameExists = false)
    {
        // An empty name becomes "Thread #n", one past the registry count at that moment, e.g. 3
        // registered -> "Thread #4".
        name = name == "" ? $"Thread #{Threads.Count + 1}" : name;

        lock (Threads)
        {
            // Check if the new thread name already exists.
            if (Threads.Any(tr => tr.Thread.Name == name))
            {
                // Stopped entries are pruned only when a conflict flag is set; otherwise the name
                // is replaced further down.
                if (quitIfSameExists | quitOtherIfSameExists)
                {
                    Threads.RemoveAll(th => th.Thread.ThreadState == System.Threading.ThreadState.Stopped);

                    // Name could be available after cleaning the stopped ones
                    if (Threads.Any(tr => tr.Thread.Name == name))
                    {
                        // Cancellation only signals the token. The old thread keeps running until
                        // its action observes the token, and it stays registered until it stops.
                        if (quitOtherIfSameExists)
                        {
                            foreach (var thread in Threads.FindAll(tr => tr.Thread.Name == name))
                            {
                                if (thread.CancellationPossible)
                                    thread.CancellationTokenSource!.Cancel();
                                else
                                    Log.GeneralLog.writeLog("Tried cancelling thread without cancellationToken" + Environment.NewLine + "Name: " + name +
                                                            Environment.NewLine + new System.Diagnostics.StackTrace());
                            }
                        }

                        // With both flags set, the old threads are signalled and no new thread is
                        // created. Callers must check for null despite the return type.
                        if (quitIfSameExists)
                            return null!; // Cancel starting the new thread
                    }
                }
                else
                {
                    // Probes "Thread #k" from count+2 upward until a name is free; a custom name
                    // that collides is also replaced by a numbered one.
                    for (int i = 1; Threads.Any(tr => tr.Thread.Name == (name = $"Thread #{Threads.Count + i + 1}")); i++)
                    {
                    }
                }
            }

            // Each thread gets its own source, but only registered threads can be cancelled
            // through this class.
            var cancellationTokenSource = new CancellationTokenSource();
            
            var t = new Thread(() =>
                               {
                                   // An exception escaping a thread would end the process, so all
                                   // exceptions are swallowed or logged. NotLoggedInException ends
                                   // the thread silently, and ThreadAbortException is rethrown.
                                   try
                                   {
                                       act.Invoke(cancellationTokenSource.Token);
                                   }
                                   catch (NotLoggedInException)
                                   {
                                   }
                                   catch (ThreadAbortException)
                                   {
                                       throw;
                                   }
                                   catch (Exception e)
                                   {
                                       Log.GeneralLog.writeLog(e);
                                   }
                               }) { Name = name };

            // Only register the thread in Threads if the kill mechanism is active, or else we create a memory leak
            if (quitIfSameExists | quitOtherIfSameExists)
                Threads.Add(new(t, cancellationTokenSource));
            
            // The thread is returned unstarted, and the caller must call Start.
            return t;
        }
    }

    /// <summary>
    ///     Creates a new thread that runs the provided delegate without a cancellation token.
    /// </summary>
    /// <param name="act">The action to execute in the worker thread.</param>
    /// <param name="name">Optional thread name. If omitted, a numbered name is generated.</param>
    /// <param name="quitIfSameExists">
    ///     If <c>true</c>, the thread won't be created if a thread with the same name already exists and is alive.
    /// </param>
    /// <returns>
    ///     The newly created (but not yet started) <see cref="Thread" />, or <c>null</c>
    ///     if one with the same name is still running and <paramref name="quitIfSameExists" /> is <c>true</c>.
    /// </returns>
    public static Thread NewThread(Action act, string name = "", bool quitIfSameExists = false)
    {
        lock (Threads)
        {
            // Unlike the other overload, the default name here is computed under the lock.
            name = name == "" ? $"Thread #{Threads.Count + 1}" : name;

            // Stopped entries are always pruned here. A remaining conflict then either returns
            // null under quitIfSameExists or takes the first free "Thread #k" from count+2 upward.
            Threads.RemoveAll(th => th.Thread.ThreadState == System.Threading.ThreadState.Stopped);

            // Check if the new thread name already exists.
            if (Threads.Any(tr => tr.Thread.Name == name))
                if (quitIfSameExists)
                    return null!; // Cancel starting the new thread
                else
                    for (int i = 2;
                         Threads.Any(tr => tr.Thread.Name == (name = $"Thread #{Threads.Count + i}"));
                         i++)
                    {
                    }

            // Same exception policy as the cancellable overload.
            var t = new Thread(() =>
                               {
                                   try
                                   {
                                       act();
                                   }
                                   catch (NotLoggedInException)
                                   {
                                   }
                                   catch (ThreadAbortException)
                                   {
                                       throw;
                                   }
                                   catch (Exception e)
                                   {
                                       Log.GeneralLog.writeLog(e);
                                   }
                               }) { Name = name };

            // Only register the thread in Threads if the kill mechanism is active, or else we create a memory leak
            if (quitIfSameExists)
                Threads.Add(new(t));
            
            // These entries have no token source, so a later quitOtherIfSameExists on the same
            // name can only log.
            return t;
        }
    }
}
