internal partial class ShotSnapshot {
    internal FixedVector Location;
    internal Polarity Status = new Polarity();
    internal ShotResult Result;
    public ShotSnapshot() {
    }
    /// <summary>
    /// Writes Location, then Result as one byte, then Status as a signed byte. Load reads them in
    /// the same order, so both methods must change together.
    /// </summary>
    internal void Save(DataFile stream) {
        Location.ccr(stream);
        stream.WriteByte((byte)(int)Result);
        stream.WriteSByte((sbyte)(int)this.Status);
    }
    internal void Load(DataFile stream) {
        Location.Load(stream);
        Result = (ShotSnapshot.ShotResult)stream.ReadByte();
        this.Status.Set(stream.ReadSByte());
    }
}
