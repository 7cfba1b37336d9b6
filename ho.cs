// One binding of an input device: a key (or mouse/joystick button), or one direction of an axis.
public class ho {
    public enum a {
        gkj = 0,    // not an axis
        gkm = 1,    // negative side of the axis
        gkn = 2     // positive side of the axis
    }
    // State of a binding at the last poll.
    public enum b {
        Up = 0,
        gkp = 1,    // released at this poll
        gkr = 2,    // pressed at this poll
        Held = 3
    }
    public UnityEngine.KeyCode gku;
    public string Axis;
    public ho.a Direction;
    public ho(UnityEngine.KeyCode key) {
        gku = key;
        Direction = ho.a.gkj;
    }
    public ho(string axis, ho.a direction) {
        gku = UnityEngine.KeyCode.None;
        Axis = axis;
        Direction = direction;
    }
    // 0..1: how far the binding is pushed, past the dead zone.
    public float GetValue(float deadZone) {
        if (Direction == ho.a.gkj) {
            return UnityEngine.Input.GetKey(gku) ? 1f : 0f;
        }
        float value = UnityEngine.Input.GetAxis(Axis);
        if (Direction == ho.a.gkm) {
            value = -value;
        }
        if (value <= deadZone) {
            return 0f;
        }
        return UnityEngine.Mathf.Clamp01((value - deadZone) / (1f - deadZone));
    }
}
