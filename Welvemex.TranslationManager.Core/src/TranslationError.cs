/*
 * Holds a serialisable error report for the add-on. It can be built from a plain message, or from
 * an exception with an optional title. In that case it copies the message, the stack trace and the
 * class and method where the exception was raised.
 */
using System;

using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    /// Properties serialise with camelCase names, for example ClassName becomes "className".
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TranslationError
    {
        public TranslationError() { }
        public TranslationError(string message)
        {
            this.Message = message;
        }

        public TranslationError(Exception ex)
            : this("Exception", ex)
        {

        }

        /// <summary>
        /// ex must not be null, because ex.Message is read without a check. TargetSite can be null,
        /// for example when an exception was never thrown, so ClassName and Method then stay null.
        /// </summary>
        public TranslationError(string title, Exception ex)
        {
            this.Title = title;
            this.Message = ex.Message;
            this.StackTrace = ex.StackTrace;
            this.ClassName = ex.TargetSite?.DeclaringType?.Name;
            this.Method = ex.TargetSite?.Name;
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public string ClassName { get; set; }
        public string Method { get; set; }
        public string StackTrace { get; set; }

    }
}
