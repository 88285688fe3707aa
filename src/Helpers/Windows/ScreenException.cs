using System;
using System.Runtime.Serialization;

namespace Helpers.Windows
{
	/// <summary>
	/// Base class of the exceptions that report a failed ChangeDisplaySettingsEx API call.
	/// </summary>
#pragma warning disable 1591
	[Serializable]
#pragma warning restore 1591
	public class ScreenException : Exception
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public ScreenException() {}
		/// <summary>
		/// Specialized Constructor.
		/// </summary>
		/// <param name="message">Message string.</param>
		public ScreenException(string message)
			: base(message) {}
		/// <summary>
		/// Specialized Constructor.
		/// </summary>
		/// <param name="message">Message string.</param>
		/// <param name="innerException">Inner exception (if any).</param>
		public ScreenException(string message, Exception innerException)
			: base(message, innerException) {}

		/// <summary>
		/// Helper Constructor.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected ScreenException(SerializationInfo info, StreamingContext context)
			: base(info, context) {}
	}
}
