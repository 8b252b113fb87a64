using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp.Start
{
    /// <summary>
    /// The app's requests over HttpClient, with the company and language headers the app adds;
    /// a failed request shows the app's own connection or download error and gives null.
    /// </summary>
    public class HttpClientService : IHttpClient
    {
        static HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Seconds.
        /// </summary>
        public int Timeout { get; set; } = 100;

        async Task<HttpResponseMessage> send(HttpRequestMessage request)
        {
            WebServiceClient.AddAdditionHeaders(client);
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(Timeout)))
                return await client.SendAsync(request, cts.Token);
        }

        /// <summary>
        /// A connection that signs in by single sign-on sends its token as the bearer.
        /// </summary>
        async Task<string> post(string requestUri, HttpContent content, Connection conn, bool isSendingFile, bool ignoreConnectionError)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri) { Content = content };
            if (conn?.OauthInfo != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await conn.OauthToken(ignoreConnectionError));
            using (var response = await send(request))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                    return body;
                await CheckNetworkSettings.LogNetworkError(requestUri, response);
                await WebServiceClient.ShowConnectionError(body, requestUri, ignoreConnectionError, isSendingFile, response);
                return null;
            }
        }

        public Task<string> PostAsync(string requestUri, HttpContent content, Connection conn, bool isSendingFile = false, bool ignoreConnectionError = false) =>
            post(requestUri, content, conn, isSendingFile, ignoreConnectionError);

        public async Task<T> PostAsync<T>(string requestUri, HttpContent content, Connection conn,
            Func<int, Table, string[], int[], string[], bool, int> insertRow = null,
            bool isSendingFile = false, bool ignoreConnectionError = false)
        {
            var json = await post(requestUri, content, conn, isSendingFile, ignoreConnectionError);
            if (string.IsNullOrEmpty(json))
                return default(T);
            if (typeof(T) == typeof(SyncData))
                return (T)(object)SyncData.fromJson(json, insertRow);
            return DeserializeObject<T>(json);
        }

        public async Task<string> GetAsync(string requestUri)
        {
            using (var response = await send(new HttpRequestMessage(HttpMethod.Get, requestUri)))
            {
                if (response.IsSuccessStatusCode)
                    return await response.Content.ReadAsStringAsync();
                await CheckNetworkSettings.LogNetworkError(requestUri, response);
                return null;
            }
        }

        /// <summary>
        /// Saves the answer to tempFile and returns it; null when the server answers an error. A
        /// server file path (as actions and synced rows give it) is fetched through the active
        /// connection's attachment link; a local path or file:// address is copied.
        /// </summary>
        public async Task<string> DownloadFile(string uri, string tempFile, bool ignoreErrorsMessage = false)
        {
            uri = await WebServiceClient.buildServerUriAsync(uri);
            if (Uri.TryCreate(uri, UriKind.Absolute, out var local) && local.IsFile)
            {
                File.Copy(local.LocalPath, tempFile, true);
                return tempFile;
            }
            using (var response = await send(new HttpRequestMessage(HttpMethod.Get, uri)))
            {
                if (!response.IsSuccessStatusCode || await WebServiceClient.ContentHasError(response.Content, uri))
                {
                    await App.ShowDownloadFileError(response, uri, ignoreErrorsMessage, false, false, false, tempFile);
                    return null;
                }
                using (var file = File.Create(tempFile))
                    await response.Content.CopyToAsync(file);
                return tempFile;
            }
        }

        public void DisposeHttpClient()
        {
            client.Dispose();
            client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        public string SerializeObject<T>(T o) => JsonConvert.SerializeObject(o);

        public T DeserializeObject<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
