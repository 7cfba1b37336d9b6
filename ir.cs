// Stopwatch timer in milliseconds (menu loading time, start-up time).
public class ir {
    private readonly System.Diagnostics.Stopwatch m_Watch = new System.Diagnostics.Stopwatch();
    public void Start(bool reset) {
        if (reset) {
            m_Watch.Reset();
        }
        m_Watch.Start();
    }
    // Stops and zeroes the timer.
    public void Reset() {
        m_Watch.Reset();
    }
    public void Stop() {
        m_Watch.Stop();
    }
    // Running?
    public bool cyx() {
        return m_Watch.IsRunning;
    }
    // Elapsed milliseconds.
    public double cyw() {
        return m_Watch.Elapsed.TotalMilliseconds;
    }
}
