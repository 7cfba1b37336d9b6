internal partial class ShotSnapshot {
    internal FixedVector Location;
    internal Polarity Status = new Polarity();
    public ShotSnapshot() {
    }
    /// <summary>
    /// Save and Load must stay in the same field order: Location, Result as one byte, then Status
    /// as a signed byte.
    /// </summary>
    internal void Save(BinaryStream stream) {
        Location.ccr(stream);
        stream.ddz((byte)(int)Result);
        stream.dea((sbyte)(int)this.Status);
    }
    internal void Load(BinaryStream stream) {
        Location.Load(stream);
        Result = (ShotSnapshot.ShotResult)stream.ddj();
        this.Status.Set(stream.ddk());
    }
}
