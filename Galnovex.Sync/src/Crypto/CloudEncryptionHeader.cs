/*
 * Holds header metadata as a plain object for System.Text.Json, with preset defaults for format,
 * version, cipher, key derivation and chunk size.
 */
using System.Text.Json.Serialization;

namespace Galnovex.Sync.Crypto;

public sealed class CloudEncryptionHeader
{
    /// <summary>
    /// The attribute fixes the JSON key, so renaming a C# property leaves existing serialized
    /// headers readable.
    /// </summary>
    [JsonPropertyName("format")]
    public string Format { get; set; } = "p365cloud";

    [JsonPropertyName("version")]
    public int Version { get; set; } = 1;

    [JsonPropertyName("cipher")]
    public string Cipher { get; set; } = "AES-256-GCM";

    [JsonPropertyName("kdf")]
    public string Kdf { get; set; } = "pbkdf2-sha256";

    [JsonPropertyName("salt")]
    public string Salt { get; set; } = "";

    [JsonPropertyName("chunk_size")]
    public int ChunkSize { get; set; } = 4194304;

    /// <summary>
    /// Typed long so sizes beyond int.MaxValue fit.
    /// </summary>
    [JsonPropertyName("source_size")]
    public long SourceSize { get; set; }

    [JsonPropertyName("source_name")]
    public string SourceName { get; set; } = "";

    [JsonPropertyName("source_sha256")]
    public string SourceSha256 { get; set; } = "";

    /// <summary>
    /// Kept as a string, so the serializer does no date parsing or formatting.
    /// </summary>
    [JsonPropertyName("created_at")]
    public string CreatedAt { get; set; } = "";
}
