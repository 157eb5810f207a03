/*
 * An Exception subclass that carries only a message and no inner exception.
 */
using System;

namespace Brarovo.Framework.Common
{
    public class BrarovoException : Exception
    {
        public BrarovoException(string message)
            : base(message)
        {
        }
    }
}
