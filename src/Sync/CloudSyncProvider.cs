/*
 * Keeps one shared history per key on a cloud service. The whole JSON body is written with PUT and
 * read with GET at a single clipboard URL, and the key goes as a Bearer token on every request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace CopySync.Sync
{
    public class CloudSyncProvider : ISyncProvider
    {
        private readonly string _url;
        private readonly HttpClient _httpClient;

        public string Name => $"Cloud ({new Uri(_url).Host})";

        public CloudSyncProvider(string apiUrl, string apiKey)
        {
            // Trimming first means a base URL ending in a slash still gets a single slash before
            // clipboard.
            _url = apiUrl.TrimEnd('/') + "/clipboard";
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        }

        public async Task UploadAsync(byte[] data)
        {
            var content = new ByteArrayContent(data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var response = await _httpClient.PutAsync(_url, content);
            response.EnsureSuccessStatusCode();
        }

        public async Task<byte[]?> DownloadAsync()
        {
            var response = await _httpClient.GetAsync(_url);
            // Not found means nothing has been uploaded for this key yet. Returning null lets
            // SyncManager skip the merge and upload the local history.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                return null;

            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }
    }
}
