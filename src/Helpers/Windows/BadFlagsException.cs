using System;
using System.Runtime.Serialization;

namespace Helpers.Windows
{
	/// <summary>
	/// Exception to indicate bad display change flags.
	/// </summary>
#pragma warning disable 1591
	[Serializable]
#pragma warning restore 1591
	public class BadFlagsException : ScreenException
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public BadFlagsException() {}
		/// <summary>
		/// Specialized Constructor.
		/// </summary>
		/// <param name="message">Message string.</param>
		public BadFlagsException(string message)
			: base(message) {}
		/// <summary>
		/// Specialized Constructor.
		/// </summary>
		/// <param name="message">Message string.</param>
		/// <param name="innerException">Inner exception (if any).</param>
		public BadFlagsException(string message, Exception innerException)
			: base(message, innerException) {}

		/// <summary>
		/// Helper Constructor.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected BadFlagsException(SerializationInfo info, StreamingContext context)
			: base(info, context) {}
	}
}
