/*
 * Gets and keeps OAuth tokens for one connection, using the authorization-code flow with PKCE, and
 * refreshes them when they expire. ValidateUser is the hub: it loads tokens from SecureStorage
 * through getTokens and checks their expiry. If needed, it calls authenticate, which first tries
 * the refresh-token grant and otherwise runs the browser login through waitForWebAuth. It then
 * saves the result with storeTokens and checks the id token's claims. AccessToken and IdToken run
 * ValidateUser first, so callers only get a token after it has passed. StopIfStuck works with
 * waitForWebAuth through shared flags to end a browser login that never returns.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using static PriraLix.MobileErp.WebServiceClient;
using static PriraLix.MobileErp.TranslateExtensions;

namespace PriraLix.MobileErp
{
    public class OauthLogin
    {
        /// <summary>
        /// PKCE verifier created by CreateCodeChallenge and sent later in the token request; both
        /// calls must use the same verifier for the same login.
        /// </summary>
        private string codeVerifier;
        /// <summary>
        /// Random value placed in the authorize URL and compared with the "state" returned in the
        /// callback.
        /// </summary>
        private string state;
        private string codeChallenge;
        Connection conn;

        /// <summary>
        /// Both endpoints are filled from the OpenID discovery document on the first authenticate
        /// call and reused after that.
        /// </summary>
        private string authorizeEndpoint = null;
        private string tokenEndpoint = null;

        /// <summary>
        /// Truncation length for the verifier: 43 is the smallest verifier length PKCE allows.
        /// </summary>
        private const int codeChallengeLength = 43;
        private Task<WebAuthenticatorResult> authTask;
        /// <summary>
        /// Set by StopIfStuck's delayed task; the polling loop in waitForWebAuth exits when it sees
        /// this flag.
        /// </summary>
        private bool stopStuckedTask;
        /// <summary>
        /// Set once the browser login has been pending for at least one 5-second poll; StopIfStuck
        /// only acts after that.
        /// </summary>
        private bool shouldCheckIfStuck;

        /// <summary>
        /// Each key is stored in SecureStorage under storageKey(key). The last entry, "timestamp",
        /// is written and read on its own as Unix seconds.
        /// </summary>
        private static readonly string[] propertyKeys = new[]
        {
            "access_token",
            "refresh_token",
            "id_token",
            "expires_in",
            "refresh_token_expires_in",
            "timestamp"
        };

        const string authLoadingMsg = "auth_loading_msg";
        bool showingAuthLoading = false;

        public OauthLogin(Connection c)
        {
            conn = c;
        }

        /// <summary>
        /// Builds the authorize URL and sets state and codeChallenge as a side effect, so each call
        /// starts a new login attempt. The redirect URI goes out through the out parameter because
        /// the token request must repeat the same value.
        /// </summary>
        string buildAuthenticationUrl(string authorizeEndpoint, out string redirectUri)
        {
            this.state = CreateCryptoGuid();
            this.codeChallenge = CreateCodeChallenge();
            var encodedChallange = HttpUtility.UrlEncode(this.codeChallenge);
            // A client id equal to this literal selects the Azure Android redirect; any other id
            // uses the app's own scheme.
            if ("YOUR_AZURE_CLIENT_ID".Equals(conn.OauthInfo.ClientId))
            {
                redirectUri = OauthInfo.AzureAndroidRedirectUri;
            }
            else
            {
                redirectUri = "com.priralix.mobile4erp:/oauthcallback";
            }
            var encodedRedirect = Uri.EscapeDataString(redirectUri);
            var encodedScopes = Uri.EscapeDataString(conn.OauthInfo.Scopes);
            return $"{authorizeEndpoint}?response_type=code&scope={encodedScopes}&prompt=login&redirect_uri={encodedRedirect}"
                + $"&client_id={conn.OauthInfo.ClientId}&state={state}&code_challenge={encodedChallange}&code_challenge_method=S256";
        }

        /// <summary>
        /// Builds a GUID from 16 random bytes and formats it with "N", which gives 32 hex digits
        /// and no dashes.
        /// </summary>
        string CreateCryptoGuid()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                byte[] bytes = new byte[16];
                rng.GetBytes(bytes);
                Guid guid = new Guid(bytes);
                return guid.ToString("N");
            };
        }

        /// <summary>
        /// The verifier is two 32-character hex GUIDs (64 characters) cut to 43. The challenge is
        /// the base64url SHA-256 of the verifier's ASCII bytes, which is the S256 method named in
        /// the authorize URL.
        /// </summary>
        string CreateCodeChallenge()
        {
            string guid1 = CreateCryptoGuid();
            string guid2 = CreateCryptoGuid();

            codeVerifier = guid1 + guid2;
            codeVerifier = codeVerifier.Substring(0, codeChallengeLength);
            using (var sha256 = SHA256.Create())
            {
                String challenge = Base64UrlEncoder.Encode(sha256.ComputeHash(System.Text.Encoding.ASCII.GetBytes(codeVerifier)));
                if (challenge.Length > codeChallengeLength)
                {
                    challenge = challenge.Substring(0, codeChallengeLength);
                }
                return challenge;
            };
        }

        /// <summary>
        /// With no refresh token, this runs the interactive login and exchanges the returned code.
        /// With a refresh token, it posts a refresh_token grant instead. It returns null on any
        /// rejected or empty result. Discovery or network exceptions outside the login block
        /// propagate to the caller, and ValidateUser catches them.
        /// </summary>
        async Task<WebAuthenticatorResult> authenticate(string refreshToken = null, bool ignoreConnectionError = false)
        {
            List<KeyValuePair<string, string>> postData = new List<KeyValuePair<string, string>>();
            IHttpClient httpClient = DependencyService.Get<IHttpClient>(DependencyFetchTarget.GlobalInstance);
            if (httpClient == null)
                return null;
            if (authorizeEndpoint == null || tokenEndpoint == null)
            {
                string res = await httpClient.GetAsync(this.conn.OauthInfo.BaseUrl + "/.well-known/openid-configuration");
                JObject jobj = JsonConvert.DeserializeObject(res) as JObject;
                authorizeEndpoint = jobj.Property("authorization_endpoint").Value.ToString();
                tokenEndpoint = jobj.Property("token_endpoint").Value.ToString();
            }

            // The interactive branch needs buildAuthenticationUrl to run before waitForWebAuth, so
            // that the state and verifier match this attempt.
            if (string.IsNullOrEmpty(refreshToken))
            {
                WebAuthenticatorResult result = null;
                string redirectUri = string.Empty;
                string uri = string.Empty;
                try
                {
                    uri = buildAuthenticationUrl(authorizeEndpoint, out redirectUri);
                    result = await waitForWebAuth(uri, redirectUri);
                }
                catch (Exception ex)
                {
                    Logger.AddMessageToLog("Exception during authentication");
                    Logger.AddMessageToLog("Uri is " + uri);
                    Logger.AddErrorToLog(ex);
                    return null;
                }
                string code = null;
                if (result == null)
                {
                    Logger.AddMessageToLog("Authentication result is empty");
                    Logger.AddMessageToLog("Uri is " + uri);
                    return null;
                }
                // A callback without "code" usually carries error properties instead; only keys
                // containing "error" are logged.
                if (!(result?.Properties?.TryGetValue("code", out code) ?? false))
                {
                    Logger.AddMessageToLog("Authentication result does not contain code");
                    Logger.AddMessageToLog("Uri is " + uri);
                    if (result?.Properties?.Count > 0)
                    {
                        foreach (var pp in result?.Properties?.Where(pp => pp.Key.Contains("error")))
                        {
                            Logger.AddMessageToLog($"Authentication error:{pp.Key}, {pp.Value}");
                        }
                    }
                    else
                    {
                        Logger.AddMessageToLog($"Authentication result contains no properties");
                    }
                    return null;
                }
                // A missing or different state means the callback does not belong to the URL built
                // above, so the code is not exchanged.
                if (!result.Properties.TryGetValue("state", out string srvState) || !srvState.Equals(state))
                {
                    Logger.AddMessageToLog($"srvstate {srvState} is wrong");
                    Logger.AddMessageToLog("Uri is " + uri);
                    return null;
                }
                postData.Add(new KeyValuePair<string, string>("grant_type", "authorization_code"));
                postData.Add(new KeyValuePair<string, string>("redirect_uri", redirectUri));
                postData.Add(new KeyValuePair<string, string>("code", code));
                postData.Add(new KeyValuePair<string, string>("code_verifier", codeVerifier));
                redirectUri = null;
                uri = null;
            }
            else
            {
                postData.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
                postData.Add(new KeyValuePair<string, string>("refresh_token", refreshToken));
            }
            postData.Add(new KeyValuePair<string, string>("client_id", conn.OauthInfo.ClientId));
            var content = new FormUrlEncodedContent(postData);
            // An empty response counts as failure; the log lists only the posted keys, never their
            // values.
            var postResult = await httpClient.PostAsync(this.tokenEndpoint, content, null, false,  ignoreConnectionError);
            if (string.IsNullOrEmpty(postResult))
            {
                Logger.AddMessageToLog($"Got error during authorization on {this.tokenEndpoint}:\r\n with the following data:\r\n {string.Join("\r\n", postData.Select(d => d.Key))}.");
                return null;
            }
            // The token endpoint's JSON fields become the result's properties, such as
            // access_token and expires_in.
            return new WebAuthenticatorResult(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(postResult));
        }

        /// <summary>
        /// Prefixing with the connection id keeps tokens for different connections apart in
        /// SecureStorage.
        /// </summary>
        private string storageKey(string key)
        {
            return this.conn.Id + $"_auth_{key}";
        }

        /// <summary>
        /// Moves Timestamp so that Timestamp plus the expires_in lifetime lands on the expiry read
        /// from the token. For example, with a 3600-second lifetime and a token exp of E, Timestamp
        /// is stored as E − 3600. A later getTokens then gets an ExpiresIn equal to E. When no
        /// claim-based expiry is found (MinValue), Timestamp is left as is.
        /// </summary>
        private async Task storeTokens(WebAuthenticatorResult res)
        {
            var expireDate = getTokenExpireDate(res, true);
            if (expireDate != DateTimeOffset.MinValue)
            {
                if (res.ExpiresIn.HasValue)
                {
                    var diff = (res.ExpiresIn.Value - res.Timestamp).TotalSeconds;
                    res.Timestamp = expireDate.AddSeconds(-diff);
                }
            }
            foreach (var key in propertyKeys)
            {
                if (res.Properties.TryGetValue(key, out var val))
                {
                    await SecureStorage.SetAsync(storageKey(key), val);
                }
            }
            // Written after the loop, so this adjusted value replaces any "timestamp" that came in
            // the properties.
            await SecureStorage.SetAsync(storageKey(propertyKeys.LastOrDefault()), res.Timestamp.ToUnixTimeSeconds().ToString());
        }

        public async Task<string> AccessToken(bool ignoreConnectionError)
        {
            if (!await ValidateUser(ignoreConnectionError))
                return null;
            var tokens = await getTokens();
            return tokens?.AccessToken;
        }

        public async Task<string> IdToken(bool ignoreConnectionError)
        {
            if (!await ValidateUser(ignoreConnectionError))
                return null;
            var tokens = await getTokens();
            return tokens?.IdToken;
        }


        /// <summary>
        /// Returns null when nothing is stored or when the timestamp is missing or not a number,
        /// even if other tokens exist. The stored value is read as Unix seconds.
        /// </summary>
        private async Task<WebAuthenticatorResult> getTokens()
        {
            var properties = new Dictionary<string, string>();
            foreach (var key in propertyKeys)
            {
                var val = await SecureStorage.GetAsync(storageKey(key));
                if (!string.IsNullOrEmpty(val))
                {
                    properties.Add(key, val);
                }
            }
            if (properties.Count > 0)
            {
                var res = new WebAuthenticatorResult(properties);
                var tsMillis = await SecureStorage.GetAsync(storageKey(propertyKeys.LastOrDefault()));
                if (string.IsNullOrEmpty(tsMillis) || !long.TryParse(tsMillis, out var ts))
                    return null;
                res.Timestamp = DateTimeOffset.FromUnixTimeSeconds(ts);
                return res;
            }
            return null;
        }

        /// <summary>
        /// Deletes every stored key for this connection, including the timestamp. Storage errors
        /// are ignored, so the call never throws.
        /// </summary>
        public void removeTokens()
        {
            try
            {
                foreach (var key in propertyKeys)
                {
                    SecureStorage.Remove(storageKey(key));
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Starts the platform browser login and polls it on a worker thread in 5-second waits. It
        /// returns the login result, or null when StopIfStuck has set stopStuckedTask. The flags
        /// are reset first so that an earlier attempt's stop request does not end this one.
        /// </summary>
        async Task<WebAuthenticatorResult> waitForWebAuth(string authUri, string redirectUri)
        {
            stopStuckedTask = false;
            shouldCheckIfStuck = false;
            authTask = WebAuthenticator.AuthenticateAsync(new Uri(authUri), new Uri(redirectUri));
            TaskCompletionSource<WebAuthenticatorResult> returnTaskSource = new TaskCompletionSource<WebAuthenticatorResult>();
            await Task.Run(async () =>
            {
                while (!stopStuckedTask)
                {
                    if (authTask.Wait(5000))
                    {
                        returnTaskSource.TrySetResult(authTask.Result);
                        return;
                    }
                    // Marks the login as pending long enough for StopIfStuck to consider it stuck.
                    shouldCheckIfStuck = true;
                }
                authTask = null;
                returnTaskSource.TrySetResult(null);
            });
            authTask = null;
            return returnTaskSource?.Task?.Result;
        }

        /// <summary>
        /// Only acts after a full poll has timed out and while the browser task is still
        /// unfinished. It waits another 5 seconds and then asks the poll loop to stop, which ends
        /// the login with a null result within the next poll.
        /// </summary>
        internal void StopIfStuck()
        {
            if (this.shouldCheckIfStuck && authTask != null)
            {
                if (authTask.Status == TaskStatus.WaitingForActivation
                    || authTask.Status == TaskStatus.WaitingToRun
                    || authTask.Status == TaskStatus.Running)
                {
                    Task.Run(async () =>
                   {
                       await Task.Delay(5000);
                       if (this.shouldCheckIfStuck && authTask != null)
                       {
                           stopStuckedTask = true;
                       }
                   });
                }
            }
        }


        /// <summary>
        /// Returns true only when an access token exists and, if identity checking is configured,
        /// the id token passes validateID. Expired, missing, or forced tokens are renewed first: a
        /// valid refresh token is tried, then a full login. New tokens are saved before validation.
        /// Any exception gives false, and the loading popup is hidden in every case.
        /// </summary>
        internal async Task<bool> ValidateUser(bool ignoreConnectionError = false, bool forceToRefresh = false)
        {
            bool isAuthenticated;
            try
            {

                Logger.AddMessageToLog($"Validating user on {conn.OauthInfo.BaseUrl}");
                var tokens = await getTokens();
                var expireDate = getTokenExpireDate(tokens);
                // Renewal is also needed when identity checking is configured (claim type and
                // expected id both set) but no id token was stored.
                if (forceToRefresh || tokens == null || string.IsNullOrEmpty(tokens.AccessToken) || expireDate < DateTimeOffset.UtcNow
                    || (!string.IsNullOrEmpty(conn.OauthInfo.IdentClaimType) && !string.IsNullOrEmpty(conn.OauthInfo.OidcId) && string.IsNullOrEmpty(tokens.IdToken)))
                {
                    if (forceToRefresh)
                    {
                        Logger.AddMessageToLog("forceToRefresh is true");
                    }
                    Logger.AddMessageToLog("Access token is " + (!string.IsNullOrEmpty(tokens?.AccessToken) ?
                        (tokens.ExpiresIn < DateTimeOffset.UtcNow ? "expired" : "OK") : "not found"));
                    // When there is no connection, this returns before any loading popup is shown
                    // or any request is made.
                    if (await ErrorIfNotConnected(false, ignoreConnectionError))
                    {
                        return false;
                    }
                    ShowAuthenticationLoading();
                    if (!string.IsNullOrEmpty(tokens?.RefreshToken)
                        && (tokens?.RefreshTokenExpiresIn == null || tokens?.RefreshTokenExpiresIn > DateTimeOffset.UtcNow))
                    {
                        Logger.AddMessageToLog("Trying to refresh access token");
                        tokens = await authenticate(tokens.RefreshToken, ignoreConnectionError);
                        // A rejected refresh falls back to the interactive login.
                        if (tokens == null)
                        {
                            Logger.AddMessageToLog("Trying to authenticate the user");
                            tokens = await authenticate(ignoreConnectionError: ignoreConnectionError);
                        }
                    }
                    else
                    {
                        Logger.AddMessageToLog("Trying to authenticate the user - no valid refresh token found");
                        tokens = await authenticate(ignoreConnectionError: ignoreConnectionError);
                    }
                    if (tokens == null)
                    {
                        return false;
                    }
                    await storeTokens(tokens);
                }
                if (string.IsNullOrEmpty(tokens?.AccessToken))
                {
                    Logger.AddMessageToLog("Access token is not present");
                    return false;
                }
                if (!string.IsNullOrEmpty(conn.OauthInfo.IdentClaimType) && !string.IsNullOrEmpty(conn.OauthInfo.OidcId))
                {

                    var idToken = tokens.IdToken;
                    if (string.IsNullOrEmpty(idToken))
                    {
                        Logger.AddMessageToLog("Id token is not present");
                        return false;
                    }
                    if (!validateID(idToken))
                    {
                        return false;
                    }
                }
                Logger.AddMessageToLog($"User {conn.OauthInfo.OidcId} authenticated successfully");
                isAuthenticated = true;
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
                isAuthenticated = false;
            }
            finally
            {
                HideAuthenticationLoading();
            }
            return isAuthenticated;
        }

        /// <summary>
        /// Both checks must pass. The first claim of type IdentClaimType must equal OidcId,
        /// ignoring case, and the first "aud" claim must exactly equal the client id. The token's
        /// signature is not verified here, because ReadJwtToken only parses it.
        /// </summary>
        private bool validateID(string idToken)
        {
            var securityToken = getSecurityToken(idToken);
            if (securityToken == null)
            {
                Logger.AddMessageToLog("Could not read id token");
                return false;
            }
            var claim = securityToken?.Claims?.FirstOrDefault(cl => cl.Type.Equals(conn.OauthInfo.IdentClaimType));
            if (string.IsNullOrEmpty(claim?.Value))
            {
                Logger.AddMessageToLog($"Claim {conn.OauthInfo.IdentClaimType} is not present in id token");
                return false;
            }
            if (!claim.Value.Equals(conn.OauthInfo.OidcId, StringComparison.CurrentCultureIgnoreCase))
            {
                Logger.AddMessageToLog($"Value of {conn.OauthInfo.IdentClaimType}  in id token is {claim.Value}. Must be {conn.OauthInfo.OidcId}");
                return false;
            }
            claim = securityToken?.Claims?.FirstOrDefault(cl => cl.Type.Equals("aud"));
            if (string.IsNullOrEmpty(claim?.Value))
            {
                Logger.AddMessageToLog("Claim 'aud' is not present in id token");
                return false;
            }
            if (!claim.Value.Equals(conn.OauthInfo.ClientId))
            {
                Logger.AddMessageToLog("Value of audience in id_token differs from client id");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The Unix epoch in UTC; the "exp" claim counts seconds from it.
        /// </summary>
        static DateTime mindate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Without innerToken, this gives ExpiresIn, or MinValue when the result or its expires_in
        /// is missing. With innerToken and identity checking configured, it reads "exp" from the
        /// access token (when TokenType is 2) or from the id token, and an integer exp replaces
        /// ExpiresIn. A missing token gives MinValue. An unreadable access token keeps ExpiresIn,
        /// while an unreadable id token gives MinValue.
        /// </summary>
        DateTimeOffset getTokenExpireDate(WebAuthenticatorResult authenticationResult, bool innerToken = false)
        {
            DateTimeOffset? expire;
            if (authenticationResult == null)
            {
                return DateTimeOffset.MinValue;
            }
            expire = authenticationResult.ExpiresIn;
            if (innerToken)
            {
                if (!string.IsNullOrEmpty(conn.OauthInfo.IdentClaimType) && !string.IsNullOrEmpty(conn.OauthInfo.OidcId))
                {
                    bool isAccessToken = conn != null && conn.OauthInfo.TokenType == 2;
                    var tokenString = isAccessToken ? authenticationResult.AccessToken : authenticationResult.IdToken;
                    if (string.IsNullOrEmpty(tokenString))
                    {
                        Logger.AddMessageToLog("get TokenExpireDate: Token is not present");
                        return DateTimeOffset.MinValue;
                    }
                    var securityToken = getSecurityToken(tokenString);
                    if (securityToken == null)
                    {
                        return isAccessToken && expire.HasValue ? expire.Value : DateTimeOffset.MinValue;
                    }
                    var claim = securityToken?.Claims?.FirstOrDefault(cl => "exp".Equals(cl.Type));
                    // The claim must fit in an Int32; otherwise ExpiresIn is kept.
                    if (Int32.TryParse(claim?.Value, out int value))
                    {
                        expire = mindate.AddSeconds(value);
                    }
                }
            }
            return expire.HasValue ? expire.Value : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Parses the JWT without validating it, and returns null after logging when the string is
        /// not a readable JWT.
        /// </summary>
        JwtSecurityToken getSecurityToken(string tokenString)
        {
            var handler = new JwtSecurityTokenHandler();
            JwtSecurityToken securityToken = null;
            try
            {
                securityToken = handler.ReadJwtToken(tokenString);
            }
            catch (Exception ex)
            {
                Logger.AddErrorToLog(ex);
            }
            return securityToken;
        }

        /// <summary>
        /// Records that the popup is open, so HideAuthenticationLoading does not close a popup that
        /// this class never showed.
        /// </summary>
        private void ShowAuthenticationLoading()
        {
            showingAuthLoading = true;
            PopupMenu.ShowLoading(authLoadingMsg.translateDictKey(), false, false);
        }

        /// <summary>
        /// Restores the previous popup or hides it, only when ShowAuthenticationLoading ran since
        /// the last hide.
        /// </summary>
        private void HideAuthenticationLoading()
        {
            if (showingAuthLoading)
            {
                PopupMenu.ResetPreviousOrHide();
                showingAuthLoading = false;
            }
        }
    }
}
