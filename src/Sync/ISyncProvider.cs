/*
 * Contract for uploading and downloading a single remote sync payload.
 */
using System.Threading.Tasks;

namespace CopySync.Sync
{
    public interface ISyncProvider
    {
        string Name { get; }
        Task UploadAsync(byte[] data);
        Task<byte[]?> DownloadAsync();
    }
}
