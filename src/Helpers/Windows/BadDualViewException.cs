using System;
using System.Runtime.Serialization;

namespace Helpers.Windows
{
	/// <summary>
	/// Exception to indicate that the ChangeDisplaySettingsEx API call reported a bad dual view setting.
	/// </summary>
#pragma warning disable 1591
	[Serializable()]
#pragma warning restore 1591
	public class BadDualViewException : ScreenException
	{
		/// <summary>
		/// Default Constructor.
		/// </summary>
		public BadDualViewException() {}
		/// <summary>
		/// Specialized Constructor.
		/// </summary>
		/// <param name="message">Message string.</param>
		public BadDualViewException(string message)
			: base(message) {}
		/// <summary>
		/// Specialized Constructor.
		/// </summary>
		/// <param name="message">Message string.</param>
		/// <param name="innerException">Inner exception (if any).</param>
		public BadDualViewException(string message, System.Exception innerException)
			: base(message, innerException) {}

		/// <summary>
		/// Helper Constructor.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected BadDualViewException(SerializationInfo info, StreamingContext context)
			: base(info, context) {}
	}
}
