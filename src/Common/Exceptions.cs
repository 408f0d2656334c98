/*
 * Three exception types that carry no data; AlreadyRunningException derives from
 * InvalidOperationException, so handlers for that base type also catch it.
 */
using System;

namespace TorleLix.Common;

[Serializable]
public class AlreadyRunningException : InvalidOperationException
{
    public AlreadyRunningException() { }
}
[Serializable]
public class NotEnoughGoldException : Exception
{
    public NotEnoughGoldException() { }
}

[Serializable]
public class NoAccountAvailableException : Exception
{
    public NoAccountAvailableException() { }
}
