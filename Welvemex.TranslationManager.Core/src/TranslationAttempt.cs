/*
 * Wraps an operation's outcome as a success flag plus either a result or a TranslationError, and
 * serialises it to JSON with camelCase names. The generic struct's private constructor means
 * attempts are built only through its Succeed and Fail factories. The non-generic class lets
 * callers build attempts with the type inferred, or from an exception.
 */
using Newtonsoft.Json;

namespace Welvemex.TranslationManager.Core
{
    /// <summary>
    /// a generic class that can be used to return 
    /// operation success/failire depending on what 
    /// problems may have occurred when performing an 
    /// operation.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public struct TranslationAttempt<TResult> 
	{
		private TranslationAttempt(bool success, TResult result, TranslationError error)
		{
			Success = success;
			Result = result;
			Error = error;
		}

		public bool Success { get; set; }
		public TResult Result { get; set; }
        public TranslationError Error { get; set; }

		public static TranslationAttempt<TResult> Fail(TranslationError error)
		{
			// A failed attempt carries default(TResult), so callers must check Success before
			// trusting Result.
			return new TranslationAttempt<TResult>(false, default(TResult), error);
		}

        public static TranslationAttempt<TResult> Succeed(TResult result)
		{
			// A successful attempt always has a null Error.
			return new TranslationAttempt<TResult>(true, result, null);
		}
	}

    public static class TranslationAttempt
    {
        public static TranslationAttempt<TResult> Succeed<TResult>(TResult result)
        {
            return TranslationAttempt<TResult>.Succeed(result);
        }

        public static TranslationAttempt<TResult> Fail<TResult>(System.Exception ex)
        {
            // Builds the TranslationError from the exception alone; the overload below also gives
            // it a title.
            return TranslationAttempt<TResult>.Fail(new TranslationError(ex));
        }

        public static TranslationAttempt<TResult> Fail<TResult>(string title, System.Exception ex)
        {
            return TranslationAttempt<TResult>.Fail(new TranslationError(title, ex));
        }
    }
}
