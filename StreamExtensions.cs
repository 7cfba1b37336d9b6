using System.IO;

public static class StreamExtensions {
  /// <summary>
  /// One shared static buffer, so concurrent copies would overwrite each other's data.
  /// </summary>
  public static byte[] CopyBuffer = new byte[65536]; // 64KB buffer.

  // Copy the binary content from one stream to another, up to an optional byte limit.
  public static void CopyStreamLimited(this Stream source, Stream destination, int limit = -1) {
    // Read them by blocks of 64 KB until there is nothing.
    int len;
    while ((len = source.Read(CopyBuffer, 0, CopyBuffer.Length)) > 0) {
      if (limit >= 0) {
        limit -= len;
        if (limit <= 0) {
          // limit is now zero or negative, so len + limit is the part of this block still allowed.
          // Example: limit 100 and a 64 KB read writes 100 bytes.
          destination.Write(CopyBuffer, 0, len + limit);
          break;
        }
      }

      destination.Write(CopyBuffer, 0, len);
    } //while
  } //CopyStreamLimited
} //StreamExtensions
