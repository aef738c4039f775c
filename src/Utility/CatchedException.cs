using System;

namespace OBTAVEL.Utility
{
    /// <summary>
    /// A caught exception logged with a prefix before its message; the original is kept inside.
    /// </summary>
    public class CatchedException : Exception
    {
        public CatchedException(string prefix, Exception inner)
            : base(prefix + inner.Message, inner)
        {
        }
    }
}
