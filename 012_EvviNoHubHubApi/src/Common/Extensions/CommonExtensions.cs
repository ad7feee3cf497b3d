/*
 * Collects general-purpose extension helpers: lenient string-to-enum parsing, cancellation tokens
 * turned into awaitable tasks, waiting for a process to exit with or without a timeout, a loose
 * value converter, and random numbers drawn from a RandomNumberGenerator. Conversion runs from
 * GetValue through TryConvert, which relies on TryParseEnum, IsSet, the two bool word sets and
 * CastTo. The timed process wait wraps a token-based wait in a CancellationTokenSource. Most
 * helpers report failure by returning a default, false or 0 rather than by throwing.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace EvviNo.Hub.HubApi.Common.Extensions
{
    public static class CommonExtensions
    {
        #region Private

        /// <summary>
        /// Accepted truth words, all lower case. IsSet and TryConvert lower-case the input before
        /// the lookup, so "YES" and "True" also match.
        /// </summary>
        private static readonly string[] BoolTrueStringSet = { "y", "true", "yes", "1" };
        /// <summary>
        /// Words TryConvert accepts as a valid false when converting a string to bool. Text in
        /// neither set makes that conversion fail.
        /// </summary>
        private static readonly string[] BoolFalseStringSet = { "n", "false", "no", "0" };

        #endregion Private

        #region Public

        /// <summary>
        /// Parses a name or number into enum T and falls back to default(T). Enum.Parse accepts
        /// numeric text even when no member has that value, so IsDefined filters those out: with
        /// members 0 to 2, "3" parses but default is returned. Null input, unknown names and a
        /// non-enum T all throw inside and are swallowed into the default.
        /// </summary>
        public static T ToEnum<T>(this string value, bool ignoreCase = true)
        {
            try
            {
                var result = (T)Enum.Parse(typeof(T), value, ignoreCase);
                if (Enum.IsDefined(typeof(T), result)) return result;
            }
            catch (Exception)
            {
                // ignored
            }

            return default(T);
        }

        /// <summary>
        /// Follows the same rules as the overload above, but a failed or undefined parse yields the
        /// caller's defaultValue instead of default(T).
        /// </summary>
        public static T ToEnum<T>(this string value, T defaultValue, bool ignoreCase = true)
        {
            try
            {
                var result = (T)Enum.Parse(typeof(T), value, ignoreCase);
                if (Enum.IsDefined(typeof(T), result)) return result;
            }
            catch (Exception)
            {
                // ignored
            }


            return defaultValue;
        }

        /// <summary>
        /// Returns true only for a defined member. When parsing succeeds but the value is
        /// undefined, false is returned while result still holds the parsed value; only a thrown
        /// parse resets result to default(T).
        /// </summary>
        public static bool TryParseEnum<T>(this string value, out T result, bool ignoreCase = true)
        {
            try
            {
                result = (T)Enum.Parse(typeof(T), value, ignoreCase);
                return Enum.IsDefined(typeof(T), result);
            }
            catch (Exception)
            {
                // ignored
            }

            result = default(T);
            return false;
        }

        /// <summary>
        /// True for null, for empty text, and for any text that Guid.TryParse reads as Guid.Empty.
        /// Whitespace alone is not treated as empty.
        /// </summary>
        public static bool IsNullOrEmptyOrEmptyGuid(this string value)
        {
            return string.IsNullOrEmpty(value) ||
                   (Guid.TryParse(value, out Guid guid) && guid == Guid.Empty);
        }

        /// <summary>
        /// Returns a task that completes with true once the token is canceled; the task never
        /// faults and never ends canceled. If the token is already canceled, Register runs the
        /// callback at once and the task is returned complete. For a token that can never be
        /// canceled, the task never finishes.
        /// </summary>
        public static Task WhenCanceled(this CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The completion source is passed as callback state rather than captured, and
            // TrySetResult tolerates being called a second time.
            cancellationToken.Register(s => { try { ((TaskCompletionSource<bool>)s!)!.TrySetResult(true); } catch (Exception) { } }, tcs);
            return tcs.Task;
        }

        /// <summary>
        /// Behaves like the token overload, applied to the source's Token.
        /// </summary>
        public static Task WhenCanceled(this CancellationTokenSource cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            CancellationToken token = cancellationToken.Token;
            token.Register(s => { try { ((TaskCompletionSource<bool>)s!)!.TrySetResult(true); } catch (Exception) { } }, tcs);
            return tcs.Task;
        }

        /// <summary>
        /// Waits for a process to exit.
        /// </summary>
        /// <param name="process">The process to monitor.</param>
        /// <param name="milliseconds">The maximum time to wait in milliseconds.</param>
        /// <returns>True if the process exited, false otherwise.</returns>
        public static async Task<bool> WaitForExitAsync(this Process process, int milliseconds)
        {
            try
            {
                // The timer starts when the source is created, so milliseconds covers the whole
                // wait. Zero cancels at once, and a negative value other than -1 makes the
                // constructor throw.
                using (var cancellation = new CancellationTokenSource(milliseconds))
                {
                    // Only the timeout's cancellation becomes false. Other errors, such as a
                    // Process object with no process behind it, propagate to the caller.
                    await process.WaitForExitAsync(cancellation.Token).ConfigureAwait(false);
                    return true;
                }
            }
            // wrap exceptions as Cancellation exceptions do not necessarily mean the process has exited
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        ///     Configures a process for asynchronous, event-driven exit monitoring.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         This method assumes that the <see cref="Process.EnableRaisingEvents"/> property
        ///         has not been enabled and will not be enabled at some later point in time.
        ///     </para>
        /// </remarks>
        /// <param name="process">The process to monitor.</param>
        /// <param name="cancellationToken">
        ///     An optional token for canceling the wait operation.
        /// </param>
        /// <returns>
        ///     The task object representing the asynchronous operation.
        /// </returns>
        public static async Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
        {
            // When Id is 0, the handle is read, and a zero handle ends the call with
            // InvalidOperationException before any event wiring.
            if (process.Id == 0) { var _ = process.Handle; if (process.Handle == IntPtr.Zero) throw new InvalidOperationException("No assiciated process"); }
            // Cancellation is checked up front only for a running process, so a process that has
            // already exited completes even when the token is canceled.
            if (!process.HasExited)
                cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Exited is raised only after EnableRaisingEvents is set, so this must happen
                // before the handler below can fire.
                process.EnableRaisingEvents = true;
            }
            catch (InvalidOperationException)
            {
                // The process might have exited prior to enabling the EnableRaisingEvents
                // Note that we can't use process.HasExited here: it might throw if the process hasn't 'Started'
                if (process.HasExited)
                    return;

                // Otherwise rethrow
                throw;
            }

            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // thread that raises Exited or cancels the token.
            var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler handler = (_, _) => tcs.TrySetResult(null);
            // Subscribing before the HasExited check below leaves no gap: an exit before the check
            // is seen by HasExited, and an exit after it fires the handler.
            process.Exited += handler;

            try
            {
                if (!process.HasExited)
                {
                    // TrySetCanceled makes the await throw TaskCanceledException, which is an
                    // OperationCanceledException. Disposing the registration after the await stops
                    // a later cancel from touching the finished source.
                    using (cancellationToken.Register(() => tcs.TrySetCanceled()))
                    {
                        await tcs.Task.ConfigureAwait(false);
                        return;
                    }
                }
            }
            finally
            {
                // Runs on every path, including an exit seen before waiting and a cancellation, so
                // the handler does not stay attached to the Process.
                process.Exited -= handler;
            }
        }

        /// <summary>
        /// True only for the words in BoolTrueStringSet, compared without regard to case. Null,
        /// empty, "false" and "2" all give false.
        /// </summary>
        public static bool IsSet(this string? value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            return Array.IndexOf(BoolTrueStringSet, value!.ToLowerInvariant()) >= 0;
        }

        public static T GetValue<T>(this IObjectMap o, string name, T defaultValue)
        {
            return GetValue(o, name, defaultValue, throwOnError: false);
        }

        /// <summary>
        /// Reads the named value, converts it with TryConvert, and falls back to defaultValue when
        /// the value is null or will not convert. TryConvert catches its own errors, so this catch
        /// only sees failures from the lookup. When throwOnError is set, those are rethrown as
        /// InvalidOperationException carrying the full exception text.
        /// </summary>
        public static T GetValue<T>(this IObjectMap o, string name, T defaultValue, bool throwOnError)
        {
            try
            {
                var data = o.GetValue(name);
                if (data != null && TryConvert<T>(data, out var result)) return result;
            }
            catch (Exception e)
            {
                if (throwOnError) throw new InvalidOperationException(e.ToString());
            }

            return defaultValue;
        }

        /// <summary>
        /// Tries the rules in a fixed order and reports success instead of throwing; every
        /// exception is caught and turned into false. A direct type match wins first, then null,
        /// enum text and bool text, then one branch chosen by T, and finally a plain cast.
        /// </summary>
        public static bool TryConvert<T>(this object? data, out T result)
        {
            result = default!;

            try
            {
                // should handle primitives
                if (data is T typed)
                {
                    // Values already of T, including subclasses and boxed values of exactly T, are
                    // returned unchanged.
                    result = typed;
                    return true;
                }

                // Null converts only when T can hold null, for example a class or Nullable<int>.
                // For int it fails.
                if (data == null)
                    return default(T) == null;
                // A string that is not a defined member falls through to the final cast, which
                // throws and is caught, giving false.
                if (typeof(T).IsEnum && data is string enumText)
                    if (enumText.TryParseEnum(out result))
                        return true;
                // "yes" gives true, "No" gives false with success, and "maybe" gives false with
                // failure. result is written in all three cases.
                if (typeof(T) == typeof(bool) && data is string s)
                {
                    var set = s.IsSet();
                    result = set.CastTo<T>();
                    return set || Array.IndexOf(BoolFalseStringSet, s.ToLowerInvariant()) >= 0;
                }

                // The type branches form one else-if chain. A T of int with non-string data skips
                // the rest and reaches the final cast, where a boxed long 5 fails because unboxing
                // needs the exact type.
                if (typeof(T) == typeof(int))
                {
                    if (data is string sData)
                    {
                        // int.Parse uses the current culture and throws on text such as "abc" or
                        // on values outside the Int32 range; the catch turns that into false.
                        result = int.Parse(sData).CastTo<T>();
                        return true;
                    }
                }

                else if (typeof(T) == typeof(DateTimeOffset))
                {
                    if (data is string text)
                    {
                        // Parsing here, and for DateTime and TimeSpan below, uses the current
                        // culture. Unreadable text throws and ends in false.
                        result = DateTimeOffset.Parse(text).CastTo<T>();
                        return true;
                    }
                }
                else if (typeof(T) == typeof(DateTime))
                {
                    if (data is string text)
                    {
                        result = DateTime.Parse(text).CastTo<T>();
                        return true;
                    }
                }
                else if (typeof(T) == typeof(TimeSpan))
                {
                    if (data is string sData)
                    {
                        result = TimeSpan.Parse(sData).CastTo<T>();
                        return true;
                    }
                }
                else if (typeof(T) == typeof(JObject))
                {
                    if (data is string sData)
                    {
                        result = JObject.Parse(sData).CastTo<T>();
                        return true;
                    }

                    // Any other input for a JObject target is rejected here.
                    if (!(data is JObject)) return false;
                }

                else if (data is JObject jObject)
                {
                    result = jObject.ToObject<T>();
                    return true;
                }
                else if (typeof(T) == typeof(byte[]))
                {
                    if (data is string sData)
                    {
                        // Text that is not valid base64 throws FormatException, which the catch
                        // turns into false.
                        result = Convert.FromBase64String(sData).CastTo<T>();
                        return true;
                    }

                    return false; //clean exit with false, to not go into default conversion (where this will throw)
                }
                else if (typeof(T) == typeof(string))
                {
                    // Local times are shifted to UTC and printed with the invariant culture. Utc
                    // and Unspecified times are printed as stored, so an Unspecified value gains
                    // the trailing Z of the "u" pattern without being converted. Anything else
                    // goes through string.Format, which uses the current culture, so 1.5 may print
                    // as "1,5".
                    if (data is DateTime dateTime)
                        if (dateTime.Kind == DateTimeKind.Local)
                            result = dateTime.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture).CastTo<T>();
                        else
                            result = dateTime.ToString("u").CastTo<T>();
                    else if (data is DateTimeOffset dateTimeOffset)
                        result = dateTimeOffset.ToString("u", CultureInfo.InvariantCulture).CastTo<T>();
                    else if (data is byte[] bytes)
                        result = Convert.ToBase64String(bytes).CastTo<T>();
                    else
                        result = string.Format("{0}", data).CastTo<T>();
                    return true;
                }


                // This is the last resort: a reference cast or an exact unboxing. A mismatch
                // throws and is caught below.
                result = (T)data;

                return true;
            }
            catch
            {
                // ignored
            }

            return false;
        }

        /// <summary>
        /// Casts through object, so a value type unboxes only to its exact type and anything else
        /// throws InvalidCastException. TryConvert uses it after boxing a parsed value whose type
        /// already equals T.
        /// </summary>
        public static T CastTo<T>(this object value)
        {
            return (T)value;
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.randomnumbergenerator.getbytes
        /// </summary>
        public static int GetRandomNumber(this RandomNumberGenerator random, int minValue, int maxValue)
        {
            // A negative minimum, a maximum of 0 or less, or an empty or inverted range returns 0,
            // which is also a possible valid result.
            if (minValue < 0 || maxValue <= 0 || minValue >= maxValue)
                return 0;

            ulong diff;
            // Draws 64 random bits and redraws when all of them are zero.
            do
            {
                diff = BitConverter.ToUInt64(GenerateRandomBytes(random, 8), 0);
            } while (diff == 0);

            // The range includes maxValue and is computed in long to avoid Int32 overflow. For
            // example, minValue 1 and maxValue 6 give a range of 6, the remainder falls between 0
            // and 5, and adding 1 yields 1 to 6.
            var range = (long)maxValue - minValue + 1;
            diff %= (ulong)range;
            // Add 'minValue' to ensure the result is within the user-specified range.
            return (int)((long)diff + minValue);
        }

        public static uint GetRandomNumber(this RandomNumberGenerator random)
        {
            // Four random bytes read as a uint, covering 0 to UInt32.MaxValue.
            return BitConverter.ToUInt32(GenerateRandomBytes(random, 4), 0);
        }

        private static byte[] GenerateRandomBytes(RandomNumberGenerator random, int bytesNumber)
        {
            // A fresh buffer of the requested size, which GetBytes fills completely.
            byte[] buffer = new byte[bytesNumber];
            random.GetBytes(buffer);
            return buffer;
        }

        #endregion Public
    }
}
