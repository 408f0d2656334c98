/*
 * Creates named, not yet started threads whose body is wrapped so that exceptions are logged
 * rather than left unhandled. A shared registry, Threads, tracks threads that were created with a
 * duplicate-handling flag. Later calls look up names in that registry to refuse a duplicate,
 * cancel same-named threads or pick a free name. Both overloads lock on the registry list itself.
 */
using TorleLix.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TorleLix.Common
{
    public static class PerformanceHelper
    {
        /// <summary>
        /// Always false; nothing here ever changes it.
        /// </summary>
        public static bool IsDesignerMode => false;

        /// <summary>
        /// Also serves as the lock object. It only holds threads created with a quit flag set, so
        /// threads created without one are invisible to later duplicate checks.
        /// </summary>
        public static List<ThreadCancellationTokenSourcePair> Threads { get; set; } = new List<ThreadCancellationTokenSourcePair>();

        /// <summary>
        /// Returns an unstarted thread, or null when quitIfSameExists is set and a live thread with
        /// the same name is registered. The caller must call Start.
        /// </summary>
        public static Thread createThread(Action<CancellationToken> act, string name, bool quitIfSameExists, bool quitOtherIfSameExists)
        {
            Thread forLater;

            // With 3 registered entries the default name becomes "Thread #4".
            if (name == "")
                name = "Thread #" + (Threads.Count + 1).ToString();

            lock (Threads)
            {
                if (Threads.Any(tr => tr.Thread.Name == name))
                {

                    if (quitIfSameExists || quitOtherIfSameExists)
                    {
                        // Drops entries whose state equals Stopped, so finished threads do not
                        // count as duplicates.
                        Threads.RemoveAll(th => th.Thread.ThreadState == ThreadState.Stopped);

                        if (Threads.Any(tr => tr.Thread.Name == name))
                        {
                            if (quitOtherIfSameExists)
                            {
                                // Cancellation is cooperative: each same-named thread only stops
                                // if its action watches the token it was given.
                                foreach (var threadPair in Threads.FindAll(tr => tr.Thread.Name == name))
                                {
                                    if (threadPair.CancellationPossible)
                                        threadPair.CancellationTokenSource.Cancel();
                                    else
                                        Log.GeneralLog.writeLog("Tried cancelling thread without cancellationToken" + Environment.NewLine +
                                            "Name: " + name + Environment.NewLine +
                                            new System.Diagnostics.StackTrace()?.ToString());
                                }
                            }
                            // When both flags are set, the other threads are cancelled first and
                            // no new thread is returned.
                            if (quitIfSameExists)
                                return null;
                        }
                    }
                    else
                    {
                        int nr = 1;
                        // With no flags set, a clashing name is replaced. With 3 entries the first
                        // attempt is "Thread #5", then "#6", until one is unused.
                        while(Threads.Any(tr => tr.Thread.Name == name))
                        {
                            name = "Thread #" + (Threads.Count + 1 + nr).ToString();
                            nr++;
                        }
                    }

                }
            }

            var cancellationTokenSource = new CancellationTokenSource();
            forLater = new Thread(
                () =>
                {
                    try
                    {
                        // NotLoggedInException ends the thread silently, ThreadAbortException
                        // propagates, and anything else is logged.
                        act.Invoke(cancellationTokenSource.Token);
                    }
                    catch (NotLoggedInException)
                    {

                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Log.GeneralLog.writeLog(ex);
                    }
                }
            )
            { Name = name };

            // Registration happens in a separate lock after the name check.
            if (quitIfSameExists || quitOtherIfSameExists)
                lock (Threads)
                    Threads.Add(new ThreadCancellationTokenSourcePair(forLater, cancellationTokenSource));

            return forLater;
        }

        public static Thread createThread(Action act, string name = "", bool quitIfSameExists = false)
        {
            lock (Threads)
            {
                if (name == "")
                    name = "Thread #" + (Threads.Count + 1).ToString();

                // Unlike the other overload, this one prunes stopped entries on every call, and
                // the whole method runs inside one lock.
                Threads.RemoveAll(th => th.Thread.ThreadState == ThreadState.Stopped);

                if (Threads.Any(tr => tr.Thread.Name == name))
                    if (quitIfSameExists)
                        return null;
                    else
                    {
                        // With 3 entries the first replacement tried is "Thread #5" (3 + 2).
                        int nr = 2;

                        while (Threads.Any(tr => tr.Thread.Name == name))
                        {
                            name = "Thread #" + (Threads.Count + nr).ToString();
                            nr++;
                        }

                    }

                Thread forLater = new Thread(
                    () =>
                    {
                        try
                        {
                            act.Invoke();
                        }
                        catch (NotLoggedInException)
                        {

                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            Log.GeneralLog.writeLog(ex);
                        }
                    }
                )
                { Name = name };

                // This overload registers the thread without a token source, and only when
                // quitIfSameExists is set.
                if (quitIfSameExists)
                    Threads.Add(new ThreadCancellationTokenSourcePair(forLater));

                return forLater;
            }
        }
    }
}
