/// <summary>
/// Tracks holders by hand: Retain increments RefCount, Release decrements it, and reaching zero
/// calls OnLastRelease.
/// </summary>
public class ReferenceCounted { // refCounter
    public int RefCount;

    public ReferenceCounted() { }

    public ReferenceCounted Retain() {
        RefCount++;
        return this;
    }

    public void Release() {
        Assert.Check(RefCount > 0, string.Empty);

        // The hook fires only on the one-to-zero step.
        if (--RefCount == 0) OnLastRelease();
    }

    public virtual void OnLastRelease() { }
}
