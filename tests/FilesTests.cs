// IniFile, DataFile and TextFileHandle on real files in a temporary persistent data folder.
namespace Game.Tests {
using System.IO;
using UnityEngine;
using Xunit; // inside the namespace, so Xunit's Assert wins over the game's own Assert class

public class FilesTests
{
    /// <summary>
    /// Put and the DataFile tests both write under this folder, and SetPersistentDataPath in the
    /// static constructor points the game's file lookup at it.
    /// </summary>
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "FilesTests");

    /// <summary>
    /// This runs once, before any test in the class, so relative names such as "t.ini" written by
    /// Put are the ones IniFile and DataFile open.
    /// </summary>
    static FilesTests() { EngineHost.SetPersistentDataPath(Dir); DataFile.ModFolderList = null; }

    /// <summary>
    /// File.WriteAllText replaces any copy left by an earlier run, so each test starts from exactly
    /// this text.
    /// </summary>
    static void Put(string name, string text) { File.WriteAllText(Path.Combine(Dir, name), text); }

    [Fact]
    public void IniParseEditSaveKeepsLayoutAndReadsBack()
    {
        // The fixture mixes a block comment, line comments, a trailing comment, a comment inside a
        // value and tab separators, so the save below can be checked to keep each of them where it
        // was.
        Put("t.ini", "/* block */\r\n// head\r\n[Game]\r\nName = Alpha // note\r\nLevel=3\r\nSpeed = /* c */ 7\r\n[Video]\r\nWidth\t=\t800\r\n");
        var ini = new IniFile("t.ini");
        Assert.Equal("Alpha", ini.GetString("Game", "Name", null));
        Assert.Equal(3, ini.GetInt("Game", "Level"));
        Assert.Equal(800, ini.GetInt("Video", "Width"));
        Assert.Equal(7, ini.GetInt("Game", "Speed")); // a block comment before a value is skipped
        // "//" starts a comment rather than a key, so looking it up finds no entry.
        Assert.Null(ini.GetEntry("Game", "//"));
        Assert.Equal("Video", ini.GetSection("Video").Name);
        ini.SetString("Game", "Name", "Beta");
        ini.SetNumber("Video", "Width", 1024);
        ini.SetBool("New", "On", true);
        // SetBool on the missing section New adds that section, which the "[New]" check below
        // confirms.
        Assert.True(ini.Save());
        string text = File.ReadAllText(Path.Combine(Dir, "t.ini"));
        Assert.Contains("// head", text);
        // Only the value is replaced: the spaces around "=" and the trailing comment stay as they
        // were, as do the tabs around Width.
        Assert.Contains("Name = Beta // note", text);
        Assert.Contains("/* block */", text);
        Assert.Contains("Speed = /* c */ 7", text);
        Assert.Contains("Width\t=\t1024", text);
        Assert.Contains("[New]", text);
        // Reloading from disk shows the saved text parses back to the new values, and that a
        // number set with SetNumber also reads back as a double.
        var back = new IniFile("t.ini");
        Assert.Equal("Beta", back.GetString("Game", "Name", null));
        Assert.Equal(1024.0, back.GetDouble("Video", "Width", 0));
        Assert.True(back.GetBool("New", "On"));
    }

    [Fact]
    public void IniModMergeOverridesAddsAndDeletesKeys()
    {
        Put("m.ini", "[A]\r\nk = 3\r\nx = 1\r\ny = 2\r\n");
        // The mod file overrides x, lists y with no value and adds a whole section B, while k
        // appears only in the base.
        Put("m_Mod.ini", "[A]\r\nx = 5\r\ny\r\n[B]\r\nz = 7\r\n");
        var ini = new IniFile("m.ini");
        // With both flags set, Load merges the mod over the values already loaded, since k from
        // the base survives below.
        Assert.True(ini.Load("m_Mod.ini", true, true));
        Assert.Equal(3, ini.GetInt("A", "k"));
        Assert.Equal(5, ini.GetInt("A", "x"));
        // A key given with no "=" in the mod file removes the base key, so the default comes back.
        Assert.Equal("gone", ini.GetString("A", "y", "gone"));
        Assert.Equal(7, ini.GetInt("B", "z"));
        Assert.True(ini.IsModded);
    }

    [Fact]
    public void DataFileBinaryRoundTripIsLittleEndian()
    {
        // The name is appended with no separator and is later found by FileExists under the bare
        // name, so the test relies on GetPersistentPath ending in a separator.
        string path = DataFile.GetPersistentPath() + "t.bin";
        DataFile f = DataFile.OpenForWrite(path);
        f.WriteInt(-5); f.WriteInt16(-2); f.WriteUShort(65000); f.WriteUInt32(4000000000u); f.WriteLong(-7L);
        f.WriteFloat(1.5f); f.WriteDouble(-2.25); f.WriteBool(true); f.WriteByte(200); f.WriteSByte(-100); f.WriteString("héllo");
        f.WriteIntArray(new[] { 1, 2, 3 }); f.WriteJaggedInts(new[] { new[] { 4, 5 }, new[] { 6, 7 } });
        f.WriteBlock(new byte[] { 9, 8 }); f.WriteQuaternion(new Quaternion(1, 2, 3, 4));
        DataFile.Close(ref f);
        // -5 as a 32-bit two's complement is 0xFFFFFFFB, so little-endian order puts 0xFB first
        // and 0xFF after it.
        Assert.Equal(new byte[] { 0xFB, 0xFF, 0xFF, 0xFF }, File.ReadAllBytes(path)[..4]);
        Assert.True(DataFile.FileExists("t.bin"));
        DataFile r = DataFile.OpenFile("t.bin");
        Assert.Equal(File.ReadAllBytes(path).Length, r.GetLength());
        Assert.Equal(-5, r.ReadInt()); Assert.Equal(-2, r.ReadInt16()); Assert.Equal(65000, r.ReadUInt16());
        Assert.Equal(4000000000u, r.ReadUInt()); Assert.Equal(-7L, r.ReadLong()); Assert.Equal(1.5f, r.ReadFloat());
        Assert.Equal(-2.25, r.ReadDouble()); Assert.True(r.ReadBool()); Assert.Equal(200, r.ReadByte());
        Assert.Equal(-100, r.ReadSByte()); Assert.Equal("héllo", r.ReadString());
        var ints = new int[3]; r.ReadIntArrayInto(ints); Assert.Equal(new[] { 1, 2, 3 }, ints);
        // The rows passed in give the shape that was written; element [1][1] is 7, the last int of
        // the second row.
        Assert.Equal(7, r.ReadJaggedInts(new[] { new int[2], new int[2] })[1][1]);
        Assert.Equal(new byte[] { 9, 8 }, r.ReadBlock());
        Quaternion q = r.ReadQuaternion(); Assert.Equal(4f, q.w); Assert.Equal(1f, q.x);
        // Every value is read back, so the position lands exactly on the end only if each read
        // consumes as many bytes as its write produced.
        Assert.Equal(r.GetLength(), r.GetCurrentPosition());
        r.Close();
        // Delete takes the full path, while FileExists takes the bare name.
        DataFile.Delete(path);
        Assert.False(DataFile.FileExists("t.bin"));
    }
}
}
