using System;

namespace Garviza.Device
{
    /// <summary>
    /// Thrown when a variable may not be written at the current access level, or the device did
    /// not take the value.
    /// </summary>
    public class ValueNotWritableException : Exception
    {
        public ValueNotWritableException(string message)
            : base(message)
        {
        }
    }
}
