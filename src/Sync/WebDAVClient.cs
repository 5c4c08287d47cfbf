/*
 * Stores the sync payload as one file at a fixed WebDAV URL, writing with HTTP PUT and reading
 * with GET, both using Basic authentication.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace CopySync.Sync
{
    public class WebDAVClient : ISyncProvider
    {
        private readonly string _url;
        private readonly string _authHeader;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Throws if the configured URL isn't absolute, because it is parsed on each read of Name.
        /// </summary>
        public string Name => $"WebDAV ({new Uri(_url).Host})";

        public WebDAVClient(string url, string user, string pass)
        {
            _url = url;
            // Built once from the UTF-8 "user:pass" string in Base64 and then added to every
            // request.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{pass}"));
            _authHeader = $"Basic {credentials}";
            _httpClient = new HttpClient();
        }

        public async Task UploadAsync(byte[] data)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, _url);
            request.Headers.Add("Authorization", _authHeader);
            request.Content = new ByteArrayContent(data);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
        }

        public async Task<byte[]?> DownloadAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, _url);
            request.Headers.Add("Authorization", _authHeader);

            var response = await _httpClient.SendAsync(request);
            // A 404 means nothing has been uploaded yet and returns null; any other failing status
            // throws from EnsureSuccessStatusCode.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return null;

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
