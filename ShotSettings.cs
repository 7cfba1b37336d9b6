internal partial class ShotSettings {
    /// <summary>
    /// Every field declared in this class is written by CopyFrom, so a field added here needs a
    /// matching line there, or a copied instance keeps its own old value for that field.
    /// </summary>
    internal ActionId Action;
    internal AiController.ActionKind Move;
    internal ArcMode Arc;
    internal ContactKind Contact;
    internal SurfaceKind Surface;
    internal int Spin;
    internal int Stance;
    internal int Grip;
    internal int Timing;
    internal int Aim;
    internal Scalar Power;
    internal Scalar Control;
    internal Scalar Accuracy;
    internal Scalar Precision;
    internal Scalar Height;
    internal Scalar Angle;
    internal Scalar Topspin;
    internal Scalar Slice;
    internal Scalar Lob;
    internal Scalar Drop;
    internal Scalar Volley;
    internal Scalar Serve;
    internal Scalar SweetSpotScale;
    internal Scalar Fatigue;
    internal Scalar Speed;
    internal Scalar Reach;
    internal Scalar Footwork;
    internal Scalar Anticipation;
    internal Scalar Nerves;
    internal Scalar Focus;
    internal Scalar Confidence;
    internal Scalar Luck;
    internal Scalar Wind;
    internal Scalar Stamina;
    internal Scalar Pressure;
    internal Scalar Momentum;
    internal Scalar Rhythm;
    internal bool IsLeftHanded;
    internal bool IsTwoHanded;
    internal bool IsServing;
    internal bool IsReturning;
    internal FixedVector Target;
    internal FixedVector Origin;
    internal FixedVector Velocity;
    internal FixedVector Offset;
    internal FixedVector Bounds;
    internal FixedVector Pos;
    internal FixedVector Landing;
    /// <summary>
    /// Creating the instance here, through the empty constructor below, gives CopyFrom a SeedState
    /// object to copy into; the field is not readonly, so if it is set to null elsewhere, CopyFrom
    /// throws at the czg call.
    /// </summary>
    internal ControlOutput SeedState = new ControlOutput();
    public ShotSettings() {
    }
    /// <summary>
    /// All fields are copied member by member. SeedState is copied through czg into the existing
    /// instance instead of sharing the source's object, so that instance stays owned by this one.
    /// </summary>
    internal void CopyFrom(ShotSettings source) {
        // A null source throws NullReferenceException on this first read, before any field of this
        // instance has changed.
        Action = source.Action;
        Spin = source.Spin;
        Stance = source.Stance;
        Grip = source.Grip;
        Timing = source.Timing;
        Aim = source.Aim;
        Power = source.Power;
        Control = source.Control;
        Accuracy = source.Accuracy;
        Precision = source.Precision;
        Height = source.Height;
        Angle = source.Angle;
        Topspin = source.Topspin;
        Slice = source.Slice;
        Lob = source.Lob;
        Drop = source.Drop;
        Volley = source.Volley;
        Serve = source.Serve;
        SweetSpotScale = source.SweetSpotScale;
        Fatigue = source.Fatigue;
        Speed = source.Speed;
        Reach = source.Reach;
        Footwork = source.Footwork;
        Anticipation = source.Anticipation;
        Nerves = source.Nerves;
        Focus = source.Focus;
        Confidence = source.Confidence;
        Luck = source.Luck;
        Wind = source.Wind;
        Stamina = source.Stamina;
        Pressure = source.Pressure;
        Momentum = source.Momentum;
        Rhythm = source.Rhythm;
        IsLeftHanded = source.IsLeftHanded;
        IsTwoHanded = source.IsTwoHanded;
        IsServing = source.IsServing;
        IsReturning = source.IsReturning;
        Contact = source.Contact;
        Move = source.Move;
        Arc = source.Arc;
        // This is the only step that calls into other code; if it throws, the fields above already
        // hold the source's values while Target and the fields after it keep their old ones.
        SeedState.czg(source.SeedState);
        Target = source.Target;
        Origin = source.Origin;
        Velocity = source.Velocity;
        Offset = source.Offset;
        Bounds = source.Bounds;
        Pos = source.Pos;
        Landing = source.Landing;
        // Surface is copied last although it is declared with the other enum kinds near the top;
        // the order of these plain assignments does not change the result.
        Surface = source.Surface;
    }
}
