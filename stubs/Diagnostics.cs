// Stand-in for the host's diagnostics: argument checks, and a logger that writes to standard
// error, as there is no event log here.
using System;

namespace Sage.Diagnostics
{
	public enum MessageType
	{
		Warning
	}

	public static class ArgumentValidator
	{
		public static void ValidateNonNullReference(object value, string name, string context)
		{
			if (value == null)
				throw new ArgumentNullException(name, string.Format("{0}: {1} must not be null.", context, name));
		}
	}

	public static class EventLogger
	{
		public static void WriteMessage(string source, string message, MessageType type)
		{
			Console.Error.WriteLine("{0}: {1}: {2}", type, source, message);
		}
	}
}
