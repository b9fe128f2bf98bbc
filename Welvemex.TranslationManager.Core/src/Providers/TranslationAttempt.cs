/*
 * Carries the outcome of a translation operation: a success flag, an optional result of type T, a
 * message and an optional exception, all fixed when the value is created. Instances are built only
 * through the static Succeed, SucceedIf and Fail factories. The implicit bool conversion lets
 * callers test an attempt directly in a condition.
 */
using System;

namespace Welvemex.TranslationManager.Core.Providers
{
    /// <summary>
    /// A default instance reads as failed, with a null message, no exception and a default result.
    /// </summary>
    public struct TranslationAttempt<T>
    {
        private readonly bool _success;
        private readonly T _result;
        private readonly string _message;
        private readonly Exception _ex;

        public bool Success { get { return _success; } }

        public Exception Exception { get { return _ex; } }

        public string Message { get { return _message; } }

        public T Result { get { return this._result; } }

        private TranslationAttempt(bool success, T result, string message, Exception ex)
        {
            _success = success;
            _result = result;
            _message = message;
            _ex = ex;
        }

        public static TranslationAttempt<T> Succeed(T result)
        {
            return new TranslationAttempt<T>(true, result, string.Empty, null);
        }

        public static TranslationAttempt<T> Succeed(T result, string message)
        {
            return new TranslationAttempt<T>(true, result, message, null);
        }

        /// <summary>
        /// The result here is always default(T), so the attempt only records whether the condition
        /// held.
        /// </summary>
        public static TranslationAttempt<T> SucceedIf(bool condition)
        {
            return new TranslationAttempt<T>(condition, default(T), string.Empty, null);
        }

        public static TranslationAttempt<T> Fail(string message)
        {
            return new TranslationAttempt<T>(false, default(T), message, null);
        }

        public static TranslationAttempt<T> Fail(string message, Exception ex)
        {
            return new TranslationAttempt<T>(false, default(T), message, ex);
        }

        /// <summary>
        /// These two overloads keep a partial result with the failure, so Result can still be read
        /// when Success is false.
        /// </summary>
        public static TranslationAttempt<T> Fail(T result, string message, Exception ex)
        {
            return new TranslationAttempt<T>(false, result, message, ex);
        }

        public static TranslationAttempt<T> Fail(T result, string message)
        {
            return new TranslationAttempt<T>(false, result, message, null);
        }

        public static implicit operator bool(TranslationAttempt<T> a)
        {
            return a.Success;
        }

    }
}
