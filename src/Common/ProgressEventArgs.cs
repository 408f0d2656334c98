/*
 * Carries one startup progress report raised by BaseProgram.UpdateStatus: heading, detail,
 * progress value and a flag for steps that may be slow.
 */
namespace TorleLix.Common;

public class ProgressEventArgs : EventArgs
{
    public ProgressEventArgs(string status, string substatus, double progress, bool couldTakeAWhile = false)
    {
        Status = status;
        SubStatus = substatus;
        Progress = progress;
        CouldTakeAWhile = couldTakeAWhile;
    }

    public string Status { get; private set; }
    public string SubStatus { get; private set; }
    public double Progress { get; private set; }

    public bool CouldTakeAWhile { get; private set; }
}
