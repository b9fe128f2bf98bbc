// Stand-in for the Umbraco 8 host (Umbraco.Core): attempts, the runtime state, constants, Udis and
// the string and collection helpers that the add-on calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Umbraco.Core
{
    public struct Attempt<TResult>
    {
        public bool Success { get; private set; }
        public TResult Result { get; private set; }
        public Exception Exception { get; private set; }

        public static Attempt<TResult> Succeed(TResult result) => new Attempt<TResult> { Success = true, Result = result };

        public static Attempt<TResult> Fail() => new Attempt<TResult>();

        public static Attempt<TResult> Fail(Exception exception) => new Attempt<TResult> { Exception = exception };

        public static Attempt<TResult> Fail(TResult result, Exception exception) => new Attempt<TResult> { Result = result, Exception = exception };

        public static implicit operator bool(Attempt<TResult> attempt) => attempt.Success;
    }

    public static class Attempt
    {
        public static Attempt<TResult> Succeed<TResult>(TResult result) => Attempt<TResult>.Succeed(result);

        public static Attempt<TResult> Fail<TResult>() => Attempt<TResult>.Fail();

        public static Attempt<TResult> Fail<TResult>(TResult result) => Attempt<TResult>.Fail(result, null);

        public static Attempt<TResult> Fail<TResult>(TResult result, Exception exception) => Attempt<TResult>.Fail(result, exception);
    }

    /// <summary>An entity's identifier as "umb://type/id"; only Guid ids ("umb://document/guid-N") are read.</summary>
    public abstract class Udi
    {
        protected Udi(string entityType)
        {
            EntityType = entityType;
        }

        public string EntityType { get; }

        /// <summary>
        /// Here any entity type is accepted and every id is read as a Guid; Umbraco checks the type
        /// against the types it knows and parses string ids into a StringUdi.
        /// </summary>
        public static Udi Parse(string s)
        {
            var uri = new Uri(s);
            if (uri.Scheme != "umb") throw new FormatException("\"" + s + "\" is not a Udi.");
            return new GuidUdi(uri.Host, Guid.Parse(uri.AbsolutePath.TrimStart('/')));
        }
    }

    public class GuidUdi : Udi
    {
        public GuidUdi(string entityType, Guid guid) : base(entityType)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public override string ToString() => "umb://" + EntityType + "/" + Guid.ToString("N");
    }

    public enum RuntimeLevel { Unknown, Boot, Install, Upgrade, Run }

    public interface IRuntimeState
    {
        RuntimeLevel Level { get; }
        Sync.ServerRole ServerRole { get; }
        Uri ApplicationUrl { get; }
    }

    public class RuntimeState : IRuntimeState
    {
        /// <summary>
        /// Level and role are fixed defaults here, set by the host; Umbraco works them out while it
        /// boots.
        /// </summary>
        public RuntimeLevel Level { get; set; } = RuntimeLevel.Run;
        public Sync.ServerRole ServerRole { get; set; } = Sync.ServerRole.Single;
        public Uri ApplicationUrl { get; set; }
    }

    /// <summary>
    /// Sends mail through System.Net.Mail with the host's mail settings (system.net/mailSettings);
    /// a relative pickup folder is in the site folder. Each mail is logged with its recipients.
    /// </summary>
    public class EmailSender
    {
        public void Send(global::System.Net.Mail.MailMessage message)
        {
            // Under a request, Mono reads configuration through System.Web's hosting, which this
            // host doesn't have: the mail is sent outside the request's context.
            var context = global::System.Web.HttpContext.Current;
            global::System.Web.HttpContext.Current = null;
            try
            {
                Deliver(message);
            }
            finally
            {
                global::System.Web.HttpContext.Current = context;
            }
        }

        private void Deliver(global::System.Net.Mail.MailMessage message)
        {
            var settings = (global::System.Net.Configuration.SmtpSection)global::System.Configuration.ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            using (var client = new global::System.Net.Mail.SmtpClient())
            {
                if (settings?.DeliveryMethod == global::System.Net.Mail.SmtpDeliveryMethod.SpecifiedPickupDirectory)
                {
                    var folder = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
                    client.DeliveryMethod = settings.DeliveryMethod;
                    client.PickupDirectoryLocation = global::System.IO.Path.IsPathRooted(folder) ? folder : IO.IOHelper.MapPath(folder);
                    global::System.IO.Directory.CreateDirectory(client.PickupDirectoryLocation);
                }

                Logging.LoggerExtensions.Info<EmailSender>(Composing.Current.Logger, "Mail \"{subject}\" to {recipients}", message.Subject,
                    string.Join(";", message.To.Concat(message.CC).Concat(message.Bcc).Select(a => a.Address)));
                client.Send(message);
            }
        }
    }

    public static class Constants
    {
        public static class Applications
        {
            public const string Content = "content";
        }
    }

    public static class StringExtensions
    {
        public static bool InvariantEquals(this string compare, string compareTo)
            => string.Equals(compare, compareTo, StringComparison.InvariantCultureIgnoreCase);

        public static bool InvariantContains(this string compare, string compareTo)
            => compare.IndexOf(compareTo, StringComparison.OrdinalIgnoreCase) >= 0;

        public static bool InvariantContains(this IEnumerable<string> compare, string compareTo)
            => compare.Contains(compareTo, StringComparer.InvariantCultureIgnoreCase);

        public static bool InvariantStartsWith(this string compare, string compareTo)
            => compare.StartsWith(compareTo, StringComparison.InvariantCultureIgnoreCase);

        public static bool InvariantEndsWith(this string compare, string compareTo)
            => compare.EndsWith(compareTo, StringComparison.InvariantCultureIgnoreCase);

        public static string Replace(this string source, string oldString, string newString, StringComparison comparison)
        {
            var index = source.IndexOf(oldString, comparison);
            while (index >= 0)
            {
                source = source.Remove(index, oldString.Length).Insert(index, newString);
                index = source.IndexOf(oldString, index + newString.Length, comparison);
            }
            return source;
        }

        public static IEnumerable<string> ToDelimitedList(this string list, string delimiter = ",")
            => (list ?? string.Empty).Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim());

        public static IEnumerable<string> ToDelimitedList(this string list, char delimiter)
            => list.ToDelimitedList(delimiter.ToString());

        /// <summary>Takes the text off both ends, wherever it stands there.</summary>
        public static string Trim(this string value, string forRemoving)
        {
            if (string.IsNullOrEmpty(forRemoving)) return value;
            while (value.StartsWith(forRemoving)) value = value.Substring(forRemoving.Length);
            while (value.EndsWith(forRemoving)) value = value.Substring(0, value.Length - forRemoving.Length);
            return value;
        }

        public static string ReplaceMany(this string text, IDictionary<string, string> replacements)
        {
            foreach (var item in replacements)
                text = text.Replace(item.Key, item.Value);
            return text;
        }

        /// <summary>True for text that starts and ends as a JSON object or array does.</summary>
        public static bool DetectIsJson(this string input)
        {
            if (string.IsNullOrWhiteSpace(input)) return false;
            input = input.Trim();
            return (input.StartsWith("{") && input.EndsWith("}")) || (input.StartsWith("[") && input.EndsWith("]"));
        }

        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// Here only characters that are invalid in file names are dropped; Umbraco cleans the text
        /// through its short string helper, which changes more than that.
        /// </summary>
        public static string ToSafeFileName(this string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            var invalid = global::System.IO.Path.GetInvalidFileNameChars();
            return new string(text.Where(c => !invalid.Contains(c)).ToArray());
        }
    }

    public static class EnumerableExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source)
                if (seen.Add(keySelector(item)))
                    yield return item;
        }

        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
        {
            foreach (var item in dictionary.Where(predicate).ToList())
                dictionary.Remove(item.Key);
        }

        /// <summary>
        /// No check is made on groupSize here, whereas Umbraco throws when it is zero or less.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> InGroupsOf<T>(this IEnumerable<T> source, int groupSize)
        {
            var list = source.ToList();
            for (var i = 0; i < list.Count; i += groupSize)
                yield return list.Skip(i).Take(groupSize);
        }
    }

    public static class ObjectExtensions
    {
        public static IEnumerable<T> AsEnumerableOfOne<T>(this T input)
        {
            yield return input;
        }

        /// <summary>Converts a value to the type asked for, where it can.</summary>
        public static Attempt<T> TryConvertTo<T>(this object input)
        {
            try
            {
                if (input is T t) return Attempt<T>.Succeed(t);
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (input == null) return typeof(T).IsValueType && target == typeof(T) ? Attempt<T>.Fail() : Attempt<T>.Succeed(default(T));
                if (target == typeof(string)) return Attempt<T>.Succeed((T)(object)input.ToString());
                if (target == typeof(Udi)) return Attempt<T>.Succeed((T)(object)Udi.Parse(input.ToString()));
                if (target == typeof(Guid)) return Attempt<T>.Succeed((T)(object)Guid.Parse(input.ToString()));
                return Attempt<T>.Succeed((T)Convert.ChangeType(input, target, CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                return Attempt<T>.Fail(ex);
            }
        }
    }
}

namespace Umbraco.Core.Sync
{
    public enum ServerRole { Unknown, Single, Replica, Master }
}
