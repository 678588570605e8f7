/*
 * Encrypts a file into a self-describing container and decrypts it back, using AES-256-GCM with a
 * key derived from a password. EncryptFile writes a fixed ASCII magic prefix, then one line of
 * JSON header, then a sequence of authenticated chunk records. DecryptFile and Inspect read the
 * same layout in that order, and only DecryptFile derives the key and checks the chunks. Each
 * chunk's associated data is the SHA-256 of the header line plus the chunk's index, so the chunks
 * are tied to their header and to their position. Both directions write to a ".building" temp file
 * and move it onto the destination only after success.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Konscious.Security.Cryptography;

namespace Galnovex.Sync.Crypto;

public sealed class CloudEncryptionService
{
    private const string MagicString = "P365CLOUD1\n";
    /// <summary>
    /// Plaintext bytes per chunk, 4 MiB. It is stored in the header, and DecryptFile uses the
    /// header's value as the upper bound for a record's length.
    /// </summary>
    private const int DefaultChunkSize = 4 * 1024 * 1024;
    private const int TagSize = 16;
    private const int NonceSize = 12;
    private static readonly byte[] Magic = Encoding.ASCII.GetBytes(MagicString);
    private static readonly JsonSerializerOptions HeaderJsonOptions = new()
    {
        PropertyNamingPolicy = null,
        WriteIndented = false
    };

    /// <summary>
    /// ChecksumSha256 and Size describe the encrypted output file, not the source.
    /// </summary>
    public sealed record EncryptResult(string ChecksumSha256, long Size, CloudEncryptionHeader Header);

    public EncryptResult EncryptFile(string source, string destination, string password)
    {
        AssertPassword(password);
        if (!File.Exists(source)) throw new InvalidOperationException("No se encontró el respaldo que se desea cifrar.");

        var directory = Path.GetDirectoryName(destination);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

        // The salt is 16 bytes, the same count as TagSize. DecryptFile rejects a salt of any other
        // length.
        var salt = RandomNumberGenerator.GetBytes(TagSize);
        var header = new CloudEncryptionHeader
        {
            Format = "p365cloud",
            Version = 1,
            Cipher = "AES-256-GCM",
            Kdf = "argon2id",
            Salt = Convert.ToBase64String(salt),
            ChunkSize = DefaultChunkSize,
            SourceName = Path.GetFileName(source),
            SourceSize = new FileInfo(source).Length,
            SourceSha256 = ComputeSha256(source),
            CreatedAt = DateTimeOffset.Now.ToString("yyyy-MM-ddTHH:mm:sszzz")
        };

        var headerJson = JsonSerializer.Serialize(header, HeaderJsonOptions);
        // The digest covers the JSON without its trailing newline. ReadLine strips that newline on
        // read, so both sides hash identical bytes.
        var headerDigest = Sha256Hex(Encoding.UTF8.GetBytes(headerJson));
        var key = DeriveKey(password, salt, header.Kdf);
        // Output goes to a sibling temp file, so an existing destination is replaced only once
        // every chunk has been written.
        var temp = destination + ".building";
        try
        {
            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var aes = new AesGcm(key, TagSize))
            {
                output.Write(Magic, 0, Magic.Length);
                var jsonBytes = Encoding.UTF8.GetBytes(headerJson + "\n");
                output.Write(jsonBytes, 0, jsonBytes.Length);

                var chunk = new byte[header.ChunkSize];
                Span<byte> sizeBuffer = stackalloc byte[4];
                var counter = 0;
                int read;
                // An empty source never enters the loop and yields only the magic and header.
                // Decryption then reads zero size bytes, stops at once and produces an empty file.
                while ((read = ReadFully(input, chunk, 0, chunk.Length)) > 0)
                {
                    // The buffer is reused for full chunks. A short final chunk is copied to an
                    // array of its exact length so the ciphertext length matches the plaintext.
                    var data = read == chunk.Length ? chunk : chunk.AsSpan(0, read).ToArray();
                    var nonce = RandomNumberGenerator.GetBytes(NonceSize);
                    var tag = new byte[TagSize];
                    var encrypted = new byte[data.Length];
                    // A 10 MiB source gives three records with counters 0, 1 and 2 and lengths
                    // 4194304, 4194304 and 2097152. Swapping or reordering records changes the
                    // associated data, so decryption fails authentication.
                    var associated = Encoding.ASCII.GetBytes($"{headerDigest}:{counter}");
                    aes.Encrypt(nonce, data, encrypted, tag, associated);
                    // Record layout: 4-byte big-endian ciphertext length, 12-byte nonce, 16-byte
                    // tag, then the ciphertext.
                    BinaryPrimitives.WriteUInt32BigEndian(sizeBuffer, (uint)encrypted.Length);
                    output.Write(sizeBuffer);
                    output.Write(nonce, 0, nonce.Length);
                    output.Write(tag, 0, tag.Length);
                    output.Write(encrypted, 0, encrypted.Length);
                    counter++;
                }
            }
            if (File.Exists(destination)) File.Delete(destination);
            File.Move(temp, destination);
        }
        catch
        {
            if (File.Exists(temp))
            {
                try { File.Delete(temp); }
                catch (IOException) { }
            }
            throw;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }

        return new EncryptResult(ComputeSha256(destination), new FileInfo(destination).Length, header);
    }

    public CloudEncryptionHeader DecryptFile(string source, string destination, string password)
    {
        AssertPassword(password);
        using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
        var magic = new byte[Magic.Length];
        if (ReadFully(input, magic, 0, magic.Length) != magic.Length || !magic.AsSpan().SequenceEqual(Magic))
            throw new InvalidOperationException("El archivo cloud no pertenece a Galnovex365.");

        // The header is the bytes up to the first newline after the magic. A file that ends right
        // after the magic has no header.
        var headerBytes = ReadLine(input) ?? throw new InvalidOperationException("El archivo cloud no pertenece a Galnovex365.");
        var headerJson = Encoding.UTF8.GetString(headerBytes);
        CloudEncryptionHeader? header;
        try { header = JsonSerializer.Deserialize<CloudEncryptionHeader>(headerJson, HeaderJsonOptions); }
        catch (JsonException) { header = null; }
        if (header is null || header.Cipher != "AES-256-GCM") throw new InvalidOperationException("El encabezado cifrado no es compatible.");

        byte[] salt;
        try { salt = Convert.FromBase64String(header.Salt); }
        catch (FormatException) { throw new InvalidOperationException("El encabezado cifrado está dañado."); }
        // The length check also catches a header that was edited but is still valid base64.
        if (salt.Length != TagSize) throw new InvalidOperationException("El encabezado cifrado está dañado.");

        var directory = Path.GetDirectoryName(destination);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        var key = DeriveKey(password, salt, header.Kdf);
        // The digest is taken over the raw header bytes as read, not over a re-serialized header,
        // so it matches the value used during encryption.
        var digest = Sha256Hex(headerBytes);
        var counter = 0;
        var temp = destination + ".building";
        try
        {
            // This output stream is disposed when the try block ends, so the temp file is closed
            // before it is hashed and moved below.
            using var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None);
            using var aes = new AesGcm(key, TagSize);
            while (true)
            {
                var sizeBuffer = new byte[4];
                var sizeRead = ReadFully(input, sizeBuffer, 0, 4);
                // A clean end of stream is only accepted at a record boundary. A partial length
                // prefix counts as truncation.
                if (sizeRead == 0) break;
                if (sizeRead != 4) throw new InvalidOperationException("La versión cloud está truncada.");
                // A length above int.MaxValue becomes negative after the cast and is rejected by
                // the range check below.
                var encryptedLength = (int)BinaryPrimitives.ReadUInt32BigEndian(sizeBuffer);
                var nonce = new byte[NonceSize];
                var tag = new byte[TagSize];
                if (ReadFully(input, nonce, 0, NonceSize) != NonceSize || ReadFully(input, tag, 0, TagSize) != TagSize)
                    throw new InvalidOperationException("La versión cloud está corrupta.");
                if (encryptedLength < 0 || encryptedLength > header.ChunkSize)
                    throw new InvalidOperationException("La versión cloud está corrupta.");
                // Comparing against the bytes left in the file avoids allocating a large buffer
                // for a truncated file.
                if (encryptedLength > input.Length - input.Position)
                    throw new InvalidOperationException("La versión cloud está incompleta.");
                var encrypted = new byte[encryptedLength];
                if (ReadFully(input, encrypted, 0, encryptedLength) != encryptedLength)
                    throw new InvalidOperationException("La versión cloud está incompleta.");
                var plain = new byte[encryptedLength];
                var associated = Encoding.ASCII.GetBytes($"{digest}:{counter}");
                try { aes.Decrypt(nonce, encrypted, tag, plain, associated); }
                catch (CryptographicException) { throw new InvalidOperationException("Contraseña de recuperación incorrecta o copia alterada."); }
                output.Write(plain, 0, plain.Length);
                counter++;
            }
        }
        catch
        {
            if (File.Exists(temp))
            {
                try { File.Delete(temp); }
                catch (IOException) { }
            }
            throw;
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }

        // Authentication alone does not detect whole records dropped from the end. Comparing
        // against the recorded SourceSha256 catches that and any other mismatch with the original.
        if (!string.Equals(ComputeSha256(temp), header.SourceSha256, StringComparison.OrdinalIgnoreCase))
        {
            try { File.Delete(temp); }
            catch (IOException) { }
            throw new InvalidOperationException("La copia descifrada no pasó la validación SHA-256.");
        }
        if (File.Exists(destination)) File.Delete(destination);
        File.Move(temp, destination);
        return header;
    }

    /// <summary>
    /// Reads and parses the header without a password and without checking any chunk.
    /// </summary>
    public CloudEncryptionHeader Inspect(string path)
    {
        using var input = File.OpenRead(path);
        var magic = new byte[Magic.Length];
        if (ReadFully(input, magic, 0, magic.Length) != magic.Length || !magic.AsSpan().SequenceEqual(Magic))
            throw new InvalidOperationException("Formato cloud no válido.");
        var headerBytes = ReadLine(input) ?? throw new InvalidOperationException("Formato cloud no válido.");
        return JsonSerializer.Deserialize<CloudEncryptionHeader>(Encoding.UTF8.GetString(headerBytes), HeaderJsonOptions)
            ?? throw new InvalidOperationException("Encabezado cloud dañado.");
    }

    private static byte[] DeriveKey(string password, byte[] salt, string kdf)
    {
        // The KDF name comes from the header and is matched case-insensitively. Any other value
        // falls back to PBKDF2-SHA256 with 310000 iterations. Both paths return 32 bytes for
        // AES-256.
        if (string.Equals(kdf, "argon2id", StringComparison.OrdinalIgnoreCase))
        {
            using var argon = new Argon2id(Encoding.UTF8.GetBytes(password)) { Salt = salt, DegreeOfParallelism = 1, Iterations = 3, MemorySize = 256 * 1024 };
            return argon.GetBytes(32);
        }
        return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 310_000, HashAlgorithmName.SHA256, 32);
    }

    private static void AssertPassword(string password)
    {
        // The minimum is 12 UTF-16 characters, the value of NonceSize, checked before any file
        // access.
        if (password.Length < NonceSize) throw new InvalidOperationException("La contraseña de recuperación debe tener al menos 12 caracteres.");
    }

    private static string ComputeSha256(string path)
    {
        using var sha = SHA256.Create();
        using var input = File.OpenRead(path);
        // Returns lowercase hex, while DecryptFile compares it ignoring case.
        return Convert.ToHexString(sha.ComputeHash(input)).ToLowerInvariant();
    }

    private static string Sha256Hex(byte[] data) => Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

    /// <summary>
    /// Stream.Read may return fewer bytes than asked, so the loop retries. The result is below
    /// count only when the stream has ended.
    /// </summary>
    private static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
    {
        var total = 0;
        while (total < count)
        {
            var read = stream.Read(buffer, offset + total, count - total);
            if (read == 0) break;
            total += read;
        }
        return total;
    }

    private static byte[]? ReadLine(Stream stream)
    {
        // The stream is read byte by byte so that its position ends just past the newline, which
        // is where the first chunk record starts.
        using var buffer = new MemoryStream();
        int value;
        var any = false;
        while ((value = stream.ReadByte()) != -1)
        {
            any = true;
            if (value == '\n') break;
            buffer.WriteByte((byte)value);
        }
        // Null means the stream was already at its end. A blank line returns an empty array
        // instead.
        if (!any) return null;
        var result = buffer.ToArray();
        // A single trailing carriage return is dropped, so a CRLF line yields the same bytes as an
        // LF line.
        return result.Length > 0 && result[^1] == '\r' ? result[..^1] : result;
    }
}
