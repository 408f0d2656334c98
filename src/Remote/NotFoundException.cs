/*
 * Serializable exception carrying only a message; PathNotFoundException derives from it, so
 * catching this type also catches that one.
 */
namespace TorleLix.Remote
{
    using System;

    [Serializable]
    public class NotFoundException : Exception
    {
        public NotFoundException(string message)
            : base(message)
        {
        }
    }
}
