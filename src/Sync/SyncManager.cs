/*
 * Builds one sync provider from the saved config and runs each sync against it as download, merge,
 * upload. The provider is built only in RefreshProviders, so that must run again after the config
 * changes.
 */
using System.Threading.Tasks;
using CopySync.Models;

namespace CopySync.Sync
{
    public class SyncManager
    {
        private readonly ClipboardStore _store;
        private ISyncProvider? _provider;

        public SyncManager(ClipboardStore store)
        {
            _store = store;
            RefreshProviders();
        }

        public void RefreshProviders()
        {
            var config = Config.Load();
            // An unknown mode, or a mode whose required fields are empty, leaves no provider, and
            // SyncAsync then does nothing.
            _provider = config.sync_mode switch
            {
                "webdav" when config.webdav_url != "" => new WebDAVClient(config.webdav_url, config.username, config.GetPassword()),
                "cloud" when config.cloud_api_url != "" && config.cloud_key != "" => new CloudSyncProvider(config.cloud_api_url, config.cloud_key),
                "synology" when config.synology_host != "" => new SynologySyncProvider(config.synology_host, config.username, config.GetPassword()),
                _ => null
            };
        }

        // Download the shared history, merge it in, upload the result
        public async Task SyncAsync()
        {
            // Read once into a local, so a RefreshProviders call during the awaits cannot switch
            // providers halfway through a sync.
            var provider = _provider;
            if (provider == null) return;

            // Merging before the upload keeps other devices' items in the uploaded list. If the
            // download throws, nothing is uploaded.
            var data = await provider.DownloadAsync();
            if (data != null) _store.Merge(data);
            await provider.UploadAsync(_store.ToJson());
        }
    }
}
