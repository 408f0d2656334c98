/*
 * Plain serializable exception that carries only a message and holds no other state.
 */
namespace TorleLix.Remote
{
    using System;

    [Serializable]
    public class BadRequestException : Exception
    {
        public BadRequestException(string message)
            : base(message)
        {
        }
    }
}
