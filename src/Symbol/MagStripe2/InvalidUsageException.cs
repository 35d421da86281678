using System;

namespace Symbol.MagStripe2
{
	/// <summary>
	/// Thrown when a device fails to open and, as the tests show, for negative Config values.
	/// </summary>
	public class InvalidUsageException : Exception
	{
		public InvalidUsageException(string message) : base(message)
		{
		}// end constructor
	}// end class InvalidUsageException
}
