using System;
using System.Runtime.Serialization;

namespace Helpers.Windows
{
    /// <summary>
    /// Exception to indicate that the display has changed, but still is not fully updated.
    /// </summary>
#pragma warning disable 1591
    [Serializable]
#pragma warning restore 1591
    public class NotUpdatedException : ScreenException
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public NotUpdatedException()
        {
        }

        /// <summary>
        /// Specialized Constructor.
        /// </summary>
        /// <param name="message">Message string.</param>
        public NotUpdatedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Specialized Constructor.
        /// </summary>
        /// <param name="message">Message string.</param>
        /// <param name="innerException">Inner exception (if any).</param>
        public NotUpdatedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Helper Constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Serialization context.</param>
        protected NotUpdatedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
