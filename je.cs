// An attached input device (mouse, keyboard layout or joystick) with its bindings, polled once per
// frame by CGameSys.ProcessFrameInput when enabled (cdd).
public class je {
    public enum a {
        Mouse,
        hys,        // keyboard
        Joystick
    }
    public ho[] bis;
    public bool cdd;
    public float gkz;
    public je.a gkt;
    public gu Device;
    private readonly float[] m_Value;
    private readonly int[] m_HeldPolls;
    private readonly ho.b[] m_State;
    public je(gu device, int bindingCount) {
        Device = device;
        gkt = device == gu.fue ? je.a.Mouse : device < gu.fuh ? je.a.hys : je.a.Joystick;
        cdd = gkt != je.a.Joystick;
        bis = new ho[bindingCount];
        m_Value = new float[bindingCount];
        m_HeldPolls = new int[bindingCount];
        m_State = new ho.b[bindingCount];
    }
    public void cig(int slot, ho binding) {
        bis[slot] = binding;
    }
    // Number of polls the binding has been down (0 when up).
    public int cih(int slot) {
        return m_HeldPolls[slot];
    }
    // Analog value 0..1 at the last poll.
    public float cii(int slot) {
        return m_Value[slot];
    }
    public ho.b cij(int slot) {
        return m_State[slot];
    }
    public void cik() {
        for (int i = 0; i < bis.Length; i++) {
            bool wasDown = m_HeldPolls[i] != 0;
            m_Value[i] = bis[i] != null ? bis[i].GetValue(gkz) : 0f;
            bool down = m_Value[i] > 0f;
            m_HeldPolls[i] = down ? m_HeldPolls[i] + 1 : 0;
            if (down) {
                m_State[i] = wasDown ? ho.b.Held : ho.b.gkr;
            } else {
                m_State[i] = wasDown ? ho.b.gkp : ho.b.Up;
            }
        }
    }
}
