/*
 * Registers the sync feature's services with a dependency injection container, each as a
 * singleton, so every consumer shares one instance for the container's lifetime. The HTTP client
 * factory comes first, followed by the OAuth, connectivity, encryption, recovery key, storage
 * provider, sync and host services. The order only matters where one interface has several
 * implementations.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Sync.Crypto;
using Galnovex.Sync.OAuth;
using Galnovex.Sync.Providers;
using Galnovex.Sync.Recovery;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Sync;

public static class SyncServiceCollectionExtensions
{
    public static IServiceCollection AddGalnovexSync(
        this IServiceCollection services)
    {
        services.AddHttpClient();

        // OAuth
        services.AddSingleton<CloudOAuthOptions>();
        services.AddSingleton<CloudOAuthClient>();

        // Connectivity
        services.AddSingleton<
            CloudConnectivity>();

        // Encryption
        services.AddSingleton<
            CloudEncryptionService>();

        // Recovery
        services.AddSingleton<
            RecoveryKeyFormatter>();

        services.AddSingleton<
            RecoveryKeyValidator>();

        services.AddSingleton<
            DpapiRecoveryKeyStore>();

        services.AddSingleton<
            RecoveryKeyService>();
        services.AddSingleton<
            IRecoveryKeyOwnershipProof,
            RecoveryKeyOwnershipProof>();


        // Providers
        services.AddSingleton<
            ICloudStorageProvider,
            GoogleDriveStorageProvider>();

        services.AddSingleton<
            ICloudStorageProvider,
            OneDriveStorageProvider>();

        // Three implementations share ICloudStorageProvider, so resolving
        // IEnumerable<ICloudStorageProvider> yields all three in registration order, while
        // resolving the single interface returns the last one, FolderStorageProvider.
        services.AddSingleton<
            ICloudStorageProvider,
            FolderStorageProvider>();

        // Cloud sync
        services.AddSingleton<
            ICloudSyncCredentialProbe,
            CloudSyncCredentialProbe>();

        services.AddSingleton<
            IDeviceLinkRecoveryKeyProvisioner,
            DeviceLinkRecoveryKeyProvisioner>();

        services.AddSingleton<
            ICloudSyncService,
            CloudSyncManager>();

        // Host
        services.AddSingleton<
            BackupSyncHostService>();

        // Returns the same collection so further registrations can be chained.
        return services;
    }
}
