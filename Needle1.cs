/*
 * Holds general helpers: two axis-aligned rectangle types with edges stored as Left, Top, Right,
 * Bottom, one in float and one in Scalar; a three-word combined Tausworthe random generator whose
 * state can be saved, written, loaded and rewound; a byte array reader and writer for
 * little-endian fields that can move its own offset through a cursor; and a workshop item record
 * backed by a Desc.ini file. The rectangle types pair in-place methods, which change the object
 * and return it, with operators that build new objects. The generator's shifts and masks and the
 * byte cursor are static, so every instance shares them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top is the smaller y and Bottom the larger, as Contains and Height show; nothing keeps Left ≤
/// Right or Top ≤ Bottom, and the bool conversion reports whether they hold.
/// </summary>
public class FloatRect {
  public float Left = 0;
  public float Top = 0;
  public float Right = 0;
  public float Bottom = 0;
  
  
  public FloatRect() {}
  
  /// <summary>
  /// Only left is required; omitted edges default to 0, so new FloatRect(5) has Right 0 and is
  /// inverted.
  /// </summary>
  public FloatRect(float left, float top = 0, float right = 0, float bottom = 0) {
    this.Left = left;
    this.Top = top;
    this.Right = right;
    this.Bottom = bottom;
  }
  
  public FloatRect(FloatRect other) => this.CopyFrom(other);
  
  public void CopyFrom(FloatRect other) {
    this.Left = other.Left;
    this.Top = other.Top;
    this.Right = other.Right;
    this.Bottom = other.Bottom;
  }
  
  public void Clear() {
    this.Left = this.Top = this.Right = this.Bottom = 0;
  }
  
  /// <summary>
  /// Half-open test: (0,0,10,10) contains (0,0) but not (10,5), so rectangles that share an edge
  /// never both contain a point, and an empty or inverted rectangle contains nothing.
  /// </summary>
  public bool Contains(float x, float y) {
    return (x >= this.Left) && (x < this.Right) && (y >= this.Top) && (y < this.Bottom);
  }
  
  /// <summary>
  /// Changes this object; with no overlap the result is inverted, e.g. (0,0,5,5) with (10,0,20,5)
  /// gives Left 10 and Right 5, which the bool conversion reports as false.
  /// </summary>
  public FloatRect Intersect(FloatRect other) {
    if (this.Left < other.Left) this.Left = other.Left;
    if (this.Right > other.Right) this.Right = other.Right;
    if (this.Top < other.Top) this.Top = other.Top;
    if (this.Bottom > other.Bottom) this.Bottom = other.Bottom;
    return this;
  }
  
  /// <summary>
  /// Grows this object to the bounding box of both, even when other is inverted.
  /// </summary>
  public FloatRect Encapsulate(FloatRect other) {
    if (this.Left > other.Left) this.Left = other.Left;
    if (this.Right < other.Right) this.Right = other.Right;
    if (this.Top > other.Top) this.Top = other.Top;
    if (this.Bottom < other.Bottom) this.Bottom = other.Bottom;
    return this;
  }
  
  /// <summary>
  /// Index order 0 Left, 1 Top, 2 Right, 3 Bottom, the same order as the constructor; any other
  /// index throws.
  /// </summary>
  public float this[int index] {
    get {
      switch (index) {
      case 0: return this.Left;
      case 1: return this.Top;
      case 2: return this.Right;
      case 3: return this.Bottom;
      default: throw new System.InvalidOperationException("Index " + index + "for Rectangle is out of range");
      }
    }
    set {
      switch (index) {
      case 0: this.Left = value; break;
      case 1: this.Top = value; break;
      case 2: this.Right = value; break;
      case 3: this.Bottom = value; break;
      default: throw new System.InvalidOperationException("Index " + index + "for Rectangle is out of range");
      }
    }
  }
  
  /// <summary>
  /// Zero-size rectangles such as (3,3,3,3) count as true, although Contains finds no point in
  /// them.
  /// </summary>
  public static implicit operator bool(FloatRect p) => p.Left <= p.Right && p.Top <= p.Bottom;
  /// <summary>
  /// Width and Height go negative for an inverted rectangle.
  /// </summary>
  public float Width() => this.Right - this.Left;
  public float Height() => this.Bottom - this.Top;
  
  /// <summary>
  /// Shifts the rectangle, keeping its size.
  /// </summary>
  public void Move(float x, float y) {
    this.Left += x;
    this.Right += x;
    this.Top += y;
    this.Bottom += y;
  }
  
  /// <summary>
  /// Same result as Intersect, but in a new object, leaving both inputs unchanged.
  /// </summary>
  public static FloatRect operator &(FloatRect r1, FloatRect r2) {
    FloatRect r = new FloatRect();
    r.Left = Mathf.Max(r1.Left, r2.Left);   // get left bordre of a new rectangle
    r.Right = Mathf.Min(r1.Right, r2.Right);   // get right border
    r.Top = Mathf.Max(r1.Top, r2.Top);   // get upper border
    r.Bottom = Mathf.Min(r1.Bottom, r2.Bottom);   // get lower border
    return r;  // inner rectangle
  }
  
  public static FloatRect operator |(FloatRect r1, FloatRect r2) {
    FloatRect r = new FloatRect();
    r.Left = Mathf.Min(r1.Left, r2.Left);   // get left bordre of a new rectangle
    r.Right = Mathf.Max(r1.Right, r2.Right);   // get right border
    r.Top = Mathf.Min(r1.Top, r2.Top);   // get upper border
    r.Bottom = Mathf.Max(r1.Bottom, r2.Bottom);   // get lower border
    return r;  // outer rectangle
  }
  
  /// <summary>
  /// Exact float comparison of all four edges.
  /// </summary>
  public static bool operator ==(FloatRect r1, FloatRect r2) => r1.Left == r2.Left && r1.Right == r2.Right && r1.Top == r2.Top && r1.Bottom == r2.Bottom;
  public static bool operator !=(FloatRect r1, FloatRect r2) => !(r1 == r2);  
  
  public override bool Equals(object o) {
    FloatRect r2 = o as FloatRect;
    // Casting to object keeps the null test off the overloaded ==, which reads the fields of both
    // sides.
    if ((object)r2 == null) return false;
    return this == r2;
  }
  
  public override int GetHashCode() => base.GetHashCode();
} // FloatRect

/// <summary>
/// Same shape and rules as FloatRect, with Scalar edges that are converted through long when tested
/// against floats or measured.
/// </summary>
public class FixedRect {
  public Scalar Left;
  public Scalar Top;
  public Scalar Right;
  public Scalar Bottom;
  
  public FixedRect() {}
  
  public FixedRect(Scalar left, Scalar top, Scalar right, Scalar bottom) {
    this.Left = left;
    this.Top = top;
    this.Right = right;
    this.Bottom = bottom;
  }
  
  public FixedRect(FixedRect other) => this.CopyFrom(other);
  
  public void CopyFrom(FixedRect other) {
    this.Left = other.Left;
    this.Top = other.Top;
    this.Right = other.Right;
    this.Bottom = other.Bottom;
  }
  
  public void Clear() {
    this.Left = this.Top = this.Right = this.Bottom = (Scalar)0;
  }
  
  /// <summary>
  /// Same half-open rule as FloatRect: the Right and Bottom edges are outside.
  /// </summary>
  public bool Contains(float x, float y) {
    // Scalar values are compared as long against float coordinates.
    return (x >= (long)this.Left) && (x < (long)this.Right) && (y >= (long)this.Top) && (y < (long)this.Bottom);
  }
  
  /// <summary>
  /// Changes this object and may leave it inverted when the rectangles do not overlap.
  /// </summary>
  public FixedRect Intersect(FixedRect other) {
    if (this.Left < other.Left) this.Left = other.Left;
    if (this.Right > other.Right) this.Right = other.Right;
    if (this.Top < other.Top) this.Top = other.Top;
    if (this.Bottom > other.Bottom) this.Bottom = other.Bottom;
    return this;
  }
  
  public FixedRect Encapsulate(FixedRect other) {
    if (this.Left > other.Left) this.Left = other.Left;
    if (this.Right < other.Right) this.Right = other.Right;
    if (this.Top > other.Top) this.Top = other.Top;
    if (this.Bottom < other.Bottom) this.Bottom = other.Bottom;
    return this;
  }
  
  public Scalar this[int index] {
    get {
      switch (index) {
      case 0: return this.Left;
      case 1: return this.Top;
      case 2: return this.Right;
      case 3: return this.Bottom;
      default: throw new System.InvalidOperationException("Index " + index + "for Rectangle is out of range");
      }
    }
    set {
      switch (index) {
      case 0: this.Left = value; break;
      case 1: this.Top = value; break;
      case 2: this.Right = value; break;
      case 3: this.Bottom = value; break;
      default: throw new System.InvalidOperationException("Index " + index + "for Rectangle is out of range");
      }
    }
  }
  
  public static implicit operator bool(FixedRect p) => p.Left <= p.Right && p.Top <= p.Bottom;
  /// <summary>
  /// The difference is taken in Scalar, then goes through long before becoming a float.
  /// </summary>
  public float Width() => (long)(this.Right - this.Left);
  public float Height() => (long)(this.Bottom - this.Top);
  
  public void Move(Scalar x, Scalar y) {
    this.Left += x;
    this.Right += x;
    this.Top += y;
    this.Bottom += y;
  }
  
  /// <summary>
  /// When both edges are equal the else branch takes r2's value, which is the same value, so the
  /// result matches the FloatRect operator.
  /// </summary>
  public static FixedRect operator &(FixedRect r1, FixedRect r2) {
    FixedRect r = new FixedRect();
    if (r1.Left > r2.Left) r.Left = r1.Left;    // get left bordre of a new rectangle
    else r.Left = r2.Left;
    
    if (r1.Right < r2.Right) r.Right = r1.Right;    // get right border
    else r.Right = r2.Right;
    
    if (r1.Top > r2.Top) r.Top = r1.Top;    // get upper border
    else r.Top = r2.Top;
    
    if (r1.Bottom < r2.Bottom) r.Bottom = r1.Bottom;    // get lower border
    else r.Bottom = r2.Bottom;
    
    return r;  // inner rectangle
  }
  
  public static FixedRect operator |(FixedRect r1, FixedRect r2) {
    FixedRect r = new FixedRect();
    if (r1.Left < r2.Left) r.Left = r1.Left;    // get left bordre of a new rectangle
    else r.Left = r2.Left;
    
    if (r1.Right > r2.Right) r.Right = r1.Right;    // get right border
    else r.Right = r2.Right;
    
    if (r1.Top < r2.Top) r.Top = r1.Top;    // get upper border
    else r.Top = r2.Top;
    
    if (r1.Bottom > r2.Bottom) r.Bottom = r1.Bottom;    // get lower border
    else r.Bottom = r2.Bottom;
    
    return r;  // outer rectangle
  }
  
  /// <summary>
  /// Uses Scalar's own == on each edge.
  /// </summary>
  public static bool operator ==(FixedRect r1, FixedRect r2) => r1.Left == r2.Left && r1.Right == r2.Right && r1.Top == r2.Top && r1.Bottom == r2.Bottom;
  public static bool operator !=(FixedRect r1, FixedRect r2) => !(r1 == r2);  
  
  public override bool Equals(object o) {
    FixedRect r2 = o as FixedRect;
    if ((object)r2 == null) return false;
    return this == r2;
  }
  
  public override int GetHashCode() => base.GetHashCode();
} // FixedRect

/// <summary>
/// Combined Tausworthe generator in the taus88 form: each draw steps three 32-bit words by shift,
/// mask and XOR and XORs the words together.
/// </summary>
public class TausRandom {
  public static int Tap1A = 13;
  public static int Tap2A = 2;
  public static int Tap3A = 3;
  public static int Tap1B = 12;
  public static int Tap2B = 4;
  public static int Tap3B = 17;
  public static uint Mask1;
  public static uint Mask2;
  public static uint Mask3;
  public static int Shift1;
  public static int Shift2;
  public static int Shift3;
  /// <summary>
  /// Current words; every call to NextFloat or NextUInt replaces all three.
  /// </summary>
  public uint State1;
  public uint State2;
  public uint State3;
  /// <summary>
  /// Snapshot taken by SaveState and copied back by RestoreState.
  /// </summary>
  public uint SavedState1;
  public uint SavedState2;
  public uint SavedState3;
  /// <summary>
  /// Counts NextFloat and NextUInt calls; RestoreState does not roll it back.
  /// </summary>
  public int Draws;
  
  /// <summary>
  /// Sets the default words but not the static masks and shifts, so draws use whatever those
  /// statics hold until Initialize or Reseed has run.
  /// </summary>
  public TausRandom() {
    State1 = 390451501;
    State2 = 613566701;
    State3 = 858993401;
    Draws = 0;
  }
  
  /// <summary>
  /// Writes seven values in a fixed order that Load reads back the same way; always returns 0.
  /// </summary>
  public int Write(DataFile sp) {
    sp.WriteUInt(State1);
    sp.WriteUInt(State2);
    sp.WriteUInt(State3);
    sp.WriteUInt(SavedState1);
    sp.WriteUInt(SavedState2);
    sp.WriteUInt(SavedState3);
    sp.WriteInt(Draws);
    return 0;
  }
  
  /// <summary>
  /// The version is not used, and the static masks and shifts are left as they are.
  /// </summary>
  public void Load(DataFile sp, int version) {
    State1 = sp.ReadUInt();
    State2 = sp.ReadUInt();
    State3 = sp.ReadUInt();
    SavedState1 = sp.ReadUInt();
    SavedState2 = sp.ReadUInt();
    SavedState3 = sp.ReadUInt();
    Draws = sp.ReadInt();
  }
  
  public void CopyFrom(TausRandom v) {
    this.State1 = v.State1;
    this.State2 = v.State2;
    this.State3 = v.State3;
    this.SavedState1 = v.SavedState1;
    this.SavedState2 = v.SavedState2;
    this.SavedState3 = v.SavedState3;
    this.Draws = v.Draws;
  }
  
  /// <summary>
  /// Per word: b = ((s &lt;&lt; tapA) ^ s) &gt;&gt; shift, then s = ((s &amp; mask) &lt;&lt; tapB)
  /// ^ b. The top 22 bits of the XOR over 2^22 give [0, 1) in steps of 2^-22, e.g. v = 0xFFFFFFFF
  /// gives 4194303/4194304.
  /// </summary>
  public float NextFloat() {
    Draws++;
    uint v = (State1 << Tap1A) ^ State1;
    v = v >> Shift1;
    State1 = ((State1 & Mask1) << Tap1B) ^ v;
    
    v = (State2 << Tap2A) ^ State2;
    v = v >> Shift2;
    State2 = ((State2 & Mask2) << Tap2B) ^ v;
    
    v = (State3 << Tap3A) ^ State3;
    v = v >> Shift3;
    State3 = ((State3 & Mask3) << Tap3B) ^ v;
    
    v = State1 ^ State2 ^ State3;
    
    return ((float)(v >> 10))/((float)(1 << 22));
  }
  
  /// <summary>
  /// Same step as NextFloat, returning all 32 bits; both methods advance the one shared sequence.
  /// </summary>
  public uint NextUInt() {
    Draws++;
    uint v = (State1 << Tap1A) ^ State1;
    v = v >> Shift1;
    State1 = ((State1 & Mask1) << Tap1B) ^ v;
    
    v = (State2 << Tap2A) ^ State2;
    v = v >> Shift2;
    State2 = ((State2 & Mask2) << Tap2B) ^ v;
    
    v = (State3 << Tap3A) ^ State3;
    v = v >> Shift3;
    State3 = ((State3 & Mask3) << Tap3B) ^ v;
    
    return State1 ^ State2 ^ State3;
  }
  
  /// <summary>
  /// Floors r*max, e.g. r = 0.99 and max = 6 gives 5.
  /// </summary>
  public int NextInt(int max) => Mathf.FloorToInt(this.NextFloat()*max);
  
  /// <summary>
  /// Takes two draws, one for magnitude and one for sign. With min 1 and max 4, p = ln4/ln0.5 = -2,
  /// so r = 0.5 gives 4, r = 1 gives 1, and r = 0.25 gives 16: r below 0.5 lands above max, and r
  /// near 0 grows very large.
  /// </summary>
  public float NextPowerLaw(float min, float max, float offset = 0) {
    var p = Mathf.Log(max/min) / Mathf.Log(0.5f);
    var r = this.NextFloat();
    var v = min*Mathf.Pow(r, p);
    if (this.NextFloat() < 0.5f)
      v = -v;
    return offset + v;
  }
  
  /// <summary>
  /// Derives shift = k - tapB with k = 31, 29, 28, giving 19, 25 and 11, and masks UINT_MAX shifted
  /// left by 1, 3 and 4, which clear the low bits before the left shift. These statics are shared
  /// by all instances; Draws and the saved words are not touched.
  /// </summary>
  public void Initialize(uint p1 = 390451501, uint p2 = 613566701, uint p3 = 858993401) {
    var UINT_MAX = uint.MaxValue;
    int ib1 = 32-1;
    int ib2 = 32-3;
    int ib3 = 32-4;
    Shift1 = ib1-Tap1B;
    Shift2 = ib2-Tap2B;
    Shift3 = ib3-Tap3B;
    Mask1 = UINT_MAX << (32-ib1);
    Mask2 = UINT_MAX << (32-ib2);
    Mask3 = UINT_MAX << (32-ib3);

    // Doubles plus one until the seed passes 2^shift, e.g. p3 = 5 becomes 11, 23, 47 and on to
    // 3071, the first value above 2048; a zero seed becomes 1 and then grows the same way.
    while (p1 <= (1 << Shift1))  // make sure shift are << p-bits
      p1 = (p1 << 1)+1;
    while (p2 <= (1 << Shift2))  // make sure shift are << p-bits
      p2 = (p2 << 1)+1;
    while (p3 <= (1 << Shift3))  // make sure shift are << p-bits
      p3 = (p3 << 1)+1;

    Assert.IsTrue(p1 > (1 << Shift1));
    this.State1 = p1;
    Assert.IsTrue(p2 > (1 << Shift2));
    this.State2 = p2;
    Assert.IsTrue(p3 > (1 << Shift3));
    this.State3 = p3;
    return;
  }
  
  /// <summary>
  /// Initializes again from the three words it holds (the masks and shifts, and valid words), so a
  /// state set word by word (a demo's seeds, OpenDemoFile) goes on as it was written.
  /// </summary>
  public void Reseed() => this.Initialize(this.State1, this.State2, this.State3);
  
  /// <summary>
  /// Restores only the three words, so Draws keeps counting past the rewind.
  /// </summary>
  public void RestoreState() {
	  this.State1 = this.SavedState1;
	  this.State2 = this.SavedState2;
	  this.State3 = this.SavedState3;
  }
  
  /// <summary>
  /// Overwrites any earlier snapshot; only one level is kept.
  /// </summary>
  public void SaveState() {
	  this.SavedState1 = this.State1;
	  this.SavedState2 = this.State2;
	  this.SavedState3 = this.State3;
  }
} // TausRandom class

/// <summary>
/// The offset cursor is static, so reads and writes on any instance move the same cursor.
/// </summary>
public class ByteBuffer {
  /// <summary>
  /// Added to every offset; Adjust is how far the cursor has moved past LastOffset, the resolved
  /// offset of the current run.
  /// </summary>
  public static int BaseOffset;
  public static int Adjust;
  public static int LastOffset;
  public byte[] Data;
  
  public ByteBuffer(int size) => this.Data = new byte[size];  
  public ByteBuffer(byte[] data) => this.Data = data;  

  /// <summary>
  /// Starts a new base; a following call at offset 0 resolves to BaseOffset itself, because Adjust
  /// is 0.
  /// </summary>
  public static void SetBaseOffset(int offset) {
    BaseOffset = LastOffset = offset;
    Adjust = 0;
  }
  
  /// <summary>
  /// Makes the next call at offset 0 resolve to BaseOffset + adjust.
  /// </summary>
  public static void SetAdjust(int adjust) {
    LastOffset = BaseOffset;
    Adjust = adjust;
  }

  /// <summary>
  /// With BaseOffset 100, ReadInt16(10) gives 110 and sets Adjust to 2; a second ReadInt16(10)
  /// gives 112, then ReadByte(10) gives 114; ReadInt16(20) starts a new run at 120. With usecnt
  /// false, only BaseOffset is added and the cursor is left alone.
  /// </summary>
  public static int ResolveOffset(int offset, bool usecnt, int step = 0) {
    offset += BaseOffset;
    if (usecnt) {
      if (offset != LastOffset) {
        Adjust = 0;
        LastOffset = offset;
      } else offset += Adjust;
      Adjust += step;
    }
    return offset;
  }


  /// <summary>
  /// Little-endian: bytes 0x34, 0x12 give 0x1234, and 0xFE, 0xFF give -2 after the cast to short.
  /// </summary>
  public short ReadInt16(int offset = 0, bool usecnt = true) {
    offset = ResolveOffset(offset, usecnt, 2);
    return (short)(this.Data[offset] + ((this.Data[offset + 1]) << 8));
  }

  /// <summary>
  /// Element index of 16-bit values; goes around the cursor, but BaseOffset still applies.
  /// </summary>
  public short ReadInt16At(int offset, int index) => this.ReadInt16(offset + index * 2, false);

  /// <summary>
  /// Stores the low byte first; bits above 16 are dropped.
  /// </summary>
  public void WriteInt16(int value, int offset = 0, bool usecnt = true) {
    offset = ResolveOffset(offset, usecnt, 2);
    this.Data[offset] = (byte)value;
    this.Data[offset + 1] = (byte)(value >> 8);
  }

  public void WriteInt16At(int value, int offset, int index) => this.WriteInt16(value, offset + index * 2, false);


  public byte ReadByte(int offset = 0, bool usecnt = true) { 
    offset = ResolveOffset(offset, usecnt, 1);
    return this.Data[offset];
  } 
  public byte ReadByteAt(int offset, int index) => this.ReadByte(offset + index, false);

  /// <summary>
  /// The cast keeps the low 8 bits, e.g. -1 stores 255 and 300 stores 44.
  /// </summary>
  public void WriteByte(int value, int offset = 0, bool usecnt = true) {
    offset = ResolveOffset(offset, usecnt, 1);
    this.Data[offset] = (byte)value;
  }

  public void WriteByteAt(int value, int offset, int index) => this.WriteByte(value, offset + index, false);
    
  

  /// <summary>
  /// Reads the byte as signed, e.g. 200 gives -56.
  /// </summary>
  public sbyte ReadSByte(int offset = 0, bool usecnt = true) =>
    (sbyte)this.ReadByte(offset, usecnt);
  public sbyte ReadSByteAt(int offset, int index) => (sbyte)this.ReadByte(offset + index, false);

  public void WriteSByte(int value, int offset = 0, bool usecnt = true) => this.WriteByte(value, offset, usecnt);

  public void WriteSByteAt(int value, int offset, int index) => this.WriteByte(value, offset + index, false);
    

  public void WriteBool(bool value, int offset = 0, bool usecnt = true) => this.WriteByte(value ? 1 : 0, offset, usecnt);

  public void WriteBoolAt(bool value, int offset, int index) => this.WriteByte(value ? 1 : 0, offset + index, false);

  /// <summary>
  /// Any non-zero byte reads as true; WriteBool stores only 1 or 0.
  /// </summary>
  public bool ReadBool(int offset = 0, bool usecnt = true) => this.ReadByte(offset, usecnt) != 0;

  public bool ReadBoolAt(int offset, int index) => this.ReadBool(offset + index, false);
} // ByteBuffer

public class WorkshopItem2: ChainNode {
  
  /// <summary>
  /// "Desc.ini" is appended to Path directly, so Path has to end with a separator.
  /// </summary>
  public string Path; // workshop folder
  public string Title = null; // name
  /// <summary>
  /// Filled on the first GetPath call and reused after that.
  /// </summary>
  public string CachedPath = null; // sub folder
  public WorkshopItem Parent;
  public IniFile IniFile;
  public Steamworks.PublishedFileId_t PublishedFileId;
  public bool IsDirty;
  public string[] Tags;
  public string[] Categories;
  public bool[] Enabled;
  
  public WorkshopItem2( string path ) {
    this.Path = path;
  }
  
  /// <summary>
  /// Does nothing unless LoadIni has already opened the file.
  /// </summary>
  public void SaveIni() {
    if (this.IniFile != null) {
      this.IniFile.SetString("Desc", "Name", this.Title);
      this.IniFile.SetULong("Desc", "SteamID", PublishedFileId.m_PublishedFileId);
      this.IniFile.Save(null);
    }
  }

  /// <summary>
  /// Computed once; later calls return the cached string whatever root they pass. Without a parent,
  /// this is DataFile.GetFileName of Path, less one trailing "/"; with a parent, root plus the
  /// parent's ItemName, or its FileId when the name is null or empty.
  /// </summary>
  public string GetPath(string root) {
    if (CachedPath == null) {
      if (this.Parent == null) {
        CachedPath = DataFile.GetFileName(this.Path);
        if (Helpers.EndsWithExact(CachedPath, "/")) {
          CachedPath = CachedPath.Substring(0, CachedPath.Length - 1);
        }
      } else {
        CachedPath = root + ((this.Parent.ItemName != null && this.Parent.ItemName.Length > 0) ? this.Parent.ItemName : this.Parent.FileId.ToString());
      }
    }
    return CachedPath;
  }


  /// <summary>
  /// Runs only once per item, so a later call with create set does nothing. A missing name reads as
  /// "NoName" and a missing id as 0.
  /// </summary>
  public void LoadIni(bool create = false) {
    if (IniFile != null) return;
    IniFile = new IniFile(this.Path + "Desc.ini", create);
    this.Title = this.IniFile.GetString("Desc", "Name", "NoName");
    this.PublishedFileId = new Steamworks.PublishedFileId_t((ulong)IniFile.GetLong("Desc", "SteamID", 0, true));
  }

  /// <summary>
  /// Opens the ini file without creating it.
  /// </summary>
  public string GetTitle() {
    this.LoadIni(false);
    return Title;
  }
} // WorkshopItem2
