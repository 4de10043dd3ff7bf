/*
 * Declares two exception types: an internal one with no message or data, and a public one for
 * failed authentication that carries a message and, optionally, the inner cause.
 */
using System;

namespace Ralleza.Windows.Exceptions
{
    class LegacyYandexBrowserException : Exception
    {
        public LegacyYandexBrowserException()
        {
        }
    }

    /// <summary>
    /// Аутентификация завершилась неудачей
    /// </summary>
    public class GarrozaAuthException : Exception
    {
        public GarrozaAuthException(string message) : base(message) {}

        public GarrozaAuthException(string message, Exception innerException) : base(message, innerException) {}
    }
}
