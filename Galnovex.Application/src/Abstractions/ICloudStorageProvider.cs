namespace Galnovex.Application.Abstractions;

/// <summary>A cloud storage backend (folder, Google Drive, OneDrive) that holds the encrypted copies.</summary>
public interface ICloudStorageProvider
{
    /// <summary>Provider key stored with the connection: "folder", "google_drive" or "onedrive".</summary>
    string Key { get; }
    Task<bool> TestConnectionAsync(CloudConnectionState connection, CancellationToken ct = default);
    Task<CloudUploadResult> UploadAsync(CloudConnectionState connection, string localPath, string remoteName, CancellationToken ct = default);
    Task DownloadAsync(CloudConnectionState connection, string remoteId, string localPath, CancellationToken ct = default);
    Task<IReadOnlyList<CloudRemoteVersion>> ListVersionsAsync(CloudConnectionState connection, CancellationToken ct = default);
    Task<CloudQuota> QuotaAsync(CloudConnectionState connection, CancellationToken ct = default);
}
