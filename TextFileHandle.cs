/*
 * Text-mode DataFile: reads go through the TextReader and writes through the TextWriter in its
 * public fields, and Close flushes and releases both before closing the base.
 */
using System.IO;

public class TextFileHandle : DataFile {
  public TextReader Reader2 = null; // Text reader, or NULL
  public TextWriter Writer = null; // Text writer, or NULL

  /// <summary>
  /// Close nulls each field it releases, so running it again after an explicit Close skips them.
  /// </summary>
  ~TextFileHandle() {
    Close();
  } //TextFileHandle::Destructor

  public override void Close() {
    if (Writer != null) {
      Writer.Flush();
      Writer.Close();
      Writer.Dispose();
      Writer = null;
    }

    if (Reader2 != null) {
      Reader2.Close();
      Reader2.Dispose();
      Reader2 = null;
    }

    base.Close();
  }
  public override void Flush() {
    base.Flush();
    if (Writer != null) {
      Writer.Flush();
    }
  }
  public override string ReadEmptyString() {
    return Reader2.ReadLine();
  }
  public string ReadRemaining() {
    return Reader2.ReadToEnd();
  }
  public override void WriteByte(byte value) {
    // Writes the byte as decimal digits, since TextWriter formats an int as text.
    Writer.Write((int)value);
  }
  public override void WriteChar(char value) {
    Writer.Write(value);
  }
  public override void WriteString(string value) {
    Writer.Write(value);
  }
  public void WriteString2(string value) {
    Writer.Write(value);
  }
  public override void WriteEmptyString(string value) {
    Writer.WriteLine(value);
  }
} //TextFileHandle
