/*
 * Exception types for the device protocol. Each one only forwards an optional message to Exception
 * and adds no state. The protocol class throws crcException when an answer fails its CRC check,
 * AnswerException when the answer names a different address, and the NotImplementedFunction,
 * MessageLengh and DeviceNotInitialized types for device error codes.
 */
using System;

namespace Garviza.Communication
{
	public class crcException : Exception
	{
        public crcException(string Message)
            : base(Message)
        { }
        public crcException()
        {
		}
	}

	public class AnswerException : Exception
	{
		public AnswerException(string Message)
			: base(Message)
		{}
		public AnswerException()
		{
		}
	}

    public class NotImplementedFunctionException : Exception
    {
        public NotImplementedFunctionException(string Message)
            : base(Message)
        { }
        public NotImplementedFunctionException()
        {
        }
    }

    /// <summary>
    /// Thrown for device error code 0x20. secureSendRecieve catches it, sends F48 to the same
    /// address and repeats the command once.
    /// </summary>
    public class DeviceNotInitializedException : Exception
    {
        public DeviceNotInitializedException(string Message)
            : base(Message)
        { }
        public DeviceNotInitializedException()
        {
        }
    }

    public class MessageLenghException : Exception
    {
        public MessageLenghException(string Message)
            : base(Message)
        { }
        public MessageLenghException()
        {
        }
    }

		public class InvalidValueException : Exception {
			public InvalidValueException(string Message)
					: base(Message)
			{ }
			public InvalidValueException()
			{
			}
		}
}
