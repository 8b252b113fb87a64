// Stands in for Xamarin.Essentials WebAuthenticator: no browser is here, so the platform head is
// handed the address the browser would open (Browser), and the task waits, as it would while
// nobody signs in, until the platform hands back the address the sign-in page redirected to (Complete).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class WebAuthenticator
    {
        static TaskCompletionSource<WebAuthenticatorResult> pending;

        /// <summary>
        /// Opens the sign-in address in the phone's browser.
        /// </summary>
        public static Action<Uri> Browser { get; set; }

        /// <summary>
        /// The callback address of the sign-in that waits, else null.
        /// </summary>
        public static Uri Callback { get; private set; }

        public static Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            Callback = callbackUrl;
            var next = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            System.Threading.Interlocked.Exchange(ref pending, next)?.TrySetCanceled();
            Browser?.Invoke(url);
            return next.Task;
        }

        /// <summary>
        /// Ends the waiting sign-in with the parameters of the callback address (query and fragment).
        /// Returns false when no sign-in waits.
        /// </summary>
        public static bool Complete(Uri callback)
        {
            var properties = new Dictionary<string, string>();
            foreach (var part in (callback.Query.TrimStart('?') + "&" + callback.Fragment.TrimStart('#')).Split('&'))
            {
                var kv = part.Split(new[] { '=' }, 2);
                if (kv[0].Length > 0)
                    properties[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "";
            }
            Callback = null;
            return System.Threading.Interlocked.Exchange(ref pending, null)?.TrySetResult(new WebAuthenticatorResult(properties)) ?? false;
        }
    }

    /// <summary>
    /// The parameters a sign-in or token endpoint returned; the token fields read the OAuth names.
    /// </summary>
    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; }

        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;

        public string AccessToken => get("access_token");

        public string RefreshToken => get("refresh_token");

        public string IdToken => get("id_token");

        public DateTimeOffset? ExpiresIn => secondsAfterTimestamp("expires_in");

        public DateTimeOffset? RefreshTokenExpiresIn => secondsAfterTimestamp("refresh_token_expires_in");

        string get(string key) => Properties.TryGetValue(key, out var value) ? value : null;

        DateTimeOffset? secondsAfterTimestamp(string key) =>
            long.TryParse(get(key), out var seconds) ? Timestamp.AddSeconds(seconds) : (DateTimeOffset?)null;
    }
}
