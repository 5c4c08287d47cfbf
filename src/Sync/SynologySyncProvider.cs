/*
 * Stores the sync payload as one file on a Synology NAS through the FileStation web API. The
 * constructor turns the host into a base URL. Each upload or download first calls
 * EnsureAuthenticatedAsync, which logs in only when no session id is held, and that id is sent as
 * _sid on every request. A failed API reply clears the id so the next call logs in again. Errors
 * are printed and rethrown to the caller.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace CopySync.Sync
{
    public class SynologySyncProvider : ISyncProvider
    {
        private readonly string _host;
        private readonly string _user;
        private readonly string _pass;
        private string? _sid;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Must match the folder and file name that UploadAsync sends, or downloads will find no
        /// file.
        /// </summary>
        private const string SyncFilePath = "/home/copysync_sync.json";

        public string Name => $"Synology ({_host})";

        public SynologySyncProvider(string host, string user, string pass)
        {
            _host = FormatHost(host);
            _user = user;
            _pass = pass;
            
            _httpClient = new HttpClient();
            _httpClient.Timeout = TimeSpan.FromSeconds(20);
        }

        private string FormatHost(string host)
        {
            host = host.Trim();
            
            // QuickConnect ID desteği
            if (host.Contains("quickconnect.to/"))
            {
                var parts = host.Split('/');
                foreach(var p in parts) {
                    if (!string.IsNullOrEmpty(p) && !p.StartsWith("http") && !p.Contains("quickconnect.to")) {
                        host = p;
                        break;
                    }
                }
            }

            if (!host.ToLower().StartsWith("http"))
            {
                if (host.Contains(".") || host.Contains(":"))
                {
                    // Hosts containing ".to", such as QuickConnect domains, get no explicit port.
                    if (!host.Contains(":") && !host.Contains(".to")) host += ":5000";
                    host = "http://" + host;
                }
                else
                {
                    host = "https://" + host + ".direct.quickconnect.to";
                }
            }
            return host.TrimEnd('/');
        }

        public async Task<byte[]?> DownloadAsync()
        {
            await EnsureAuthenticatedAsync();
            
            try 
            {
                // The path is URL-encoded because it travels as a query parameter.
                var encodedPath = HttpUtility.UrlEncode(SyncFilePath);
                var url = $"{_host}/webapi/entry.cgi?api=SYNO.FileStation.Download&version=2&method=download&path={encodedPath}&mode=download&_sid={_sid}";
                
                var response = await _httpClient.GetAsync(url);
                if (!response.IsSuccessStatusCode) 
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null; // Dosya yoksa hata değil
                    throw new Exception($"Synology download failed: {response.StatusCode}");
                }

                var result = await response.Content.ReadAsByteArrayAsync();
                
                // Synology hata durumunda da 200 dönüp JSON verebilir: 408 dosya yok, diğer hatalarda
                // (ör. 119, oturum düştü) sid bırakılır, sonraki senkronda yeniden giriş yapılır
                if (result.Length < 500) {
                    try {
                        var jsonDoc = JsonDocument.Parse(result);
                        if (jsonDoc.RootElement.TryGetProperty("success", out var successProp) && !successProp.GetBoolean())
                        {
                            if (jsonDoc.RootElement.GetProperty("error").GetProperty("code").GetInt32() == 408) return null;
                            _sid = null;
                            throw new HttpRequestException("Synology download failed: " + Encoding.UTF8.GetString(result));
                        }
                    } catch (Exception ex) when (ex is not HttpRequestException) {}
                }

                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Synology Download error: " + ex.Message);
                throw;
            }
        }

        public async Task UploadAsync(byte[] data)
        {
            await EnsureAuthenticatedAsync();

            try 
            {
                var url = $"{_host}/webapi/entry.cgi?api=SYNO.FileStation.Upload&version=2&method=upload&_sid={_sid}";
                
                using var content = new MultipartFormDataContent();
                content.Add(new StringContent("/home"), "path");
                content.Add(new StringContent("true"), "create_parents");
                content.Add(new StringContent("true"), "overwrite");
                
                var fileContent = new ByteArrayContent(data);
                fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                content.Add(fileContent, "file", "copysync_sync.json");

                var response = await _httpClient.PostAsync(url, content);
                var resStr = await response.Content.ReadAsStringAsync();
                
                // Success is judged from the success flag in the reply body, not from the HTTP
                // status; a body that isn't JSON makes Parse throw, and the exception is logged
                // and rethrown.
                var resJson = JsonDocument.Parse(resStr).RootElement;
                if (!resJson.GetProperty("success").GetBoolean())
                {
                    _sid = null;
                    throw new Exception("Synology upload failed: " + resStr);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Synology Upload error: " + ex.Message);
                throw;
            }
        }

        private async Task EnsureAuthenticatedAsync()
        {
            if (_sid != null) return;

            // Credentials are URL-encoded into the query, and format=sid asks for the session id
            // in the JSON reply.
            var url = $"{_host}/webapi/auth.cgi?api=SYNO.API.Auth&version=3&method=login&account={HttpUtility.UrlEncode(_user)}&passwd={HttpUtility.UrlEncode(_pass)}&session=CopySync&format=sid";
            
            try
            {
                var response = await _httpClient.GetAsync(url);
                var resStr = await response.Content.ReadAsStringAsync();
                
                var resJson = JsonDocument.Parse(resStr).RootElement;
                if (resJson.GetProperty("success").GetBoolean())
                {
                    _sid = resJson.GetProperty("data").GetProperty("sid").GetString();
                }
                else
                {
                    throw new Exception("Synology login failed: " + resStr);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Synology Auth error: " + ex.Message);
                throw;
            }
        }
    }
}
