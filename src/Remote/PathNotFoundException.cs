/*
 * Narrower NotFoundException carrying only a message, so handlers written for NotFoundException
 * also catch it.
 */
namespace TorleLix.Remote
{
    using System;

    [Serializable]
    public class PathNotFoundException : NotFoundException
    {
        public PathNotFoundException(string message)
            : base(message)
        {
        }
    }
}
