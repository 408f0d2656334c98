/*
 * Pairs a thread with an optional CancellationTokenSource, so the thread can later be signalled to
 * stop.
 */
namespace TorleLix.Common;

public class ThreadCancellationTokenSourcePair
{
    public ThreadCancellationTokenSourcePair(Thread t) => Thread = t;
    public ThreadCancellationTokenSourcePair(Thread t, CancellationTokenSource cancellationTokenSource)
    {
        Thread = t;
        CancellationTokenSource = cancellationTokenSource;
    }

    public Thread Thread { get; }
    public CancellationTokenSource? CancellationTokenSource { get; }
    /// <summary>
    /// False only when the pair was built without a source, because a token taken from a source
    /// reports that it can be cancelled.
    /// </summary>
    public bool CancellationPossible => CancellationTokenSource?.Token.CanBeCanceled ?? false;
}
