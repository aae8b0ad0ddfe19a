/*
 * Holds the memory figures of one frame and formats them as a semicolon-separated row in
 * megabytes, in the column order of GetHeader; MemoryMonitor appends the collected log messages as
 * the last column.
 */
using System;

public class MemorySample
{
    public uint m_allocated { get; set; }
    public uint m_reserved { get; set; }
    public uint m_mono { get; set; }
    public uint m_monoHeap { get; set; }
    public uint m_unused { get; set; }

    public string Allocated
    {
        get
        {
            return ToMB(m_allocated);
        }
    }
    public string Reserved
    {
        get
        {
            return ToMB(m_reserved);
        }
    }

    public string Mono
    {
        get
        {
            return ToMB(m_mono);
        }
    }

    public string MonoHeap
    {
        get
        {
            return ToMB(m_monoHeap);
        }
    }

    public string Unused
    {
        get
        {
            return ToMB(m_unused);
        }
    }
    private const float BytesToMB = 0.000000953674316f; // 1.0 / (1024 * 1024)

    private int m_frame;
    private DateTime m_time;

    public MemorySample(int frame, DateTime time)
    {
        this.m_frame = frame;
        this.m_time = time;
    }

    public static string ToMB(uint value)
    {
        // Rounds to two decimals and formats with the current culture, so 1572864 bytes gives 1.5
        // and 1048576 gives 1, and the decimal separator may be a comma.
        return Math.Round(value * BytesToMB, 2).ToString();

    }

    public static string GetHeader()
    {
        return "Frame;Time;Allocated;Reserved;Mono;Mono Heap;Unused;Messages";
    }

    public override string ToString()
    {
        return m_frame + ";" + m_time + "; " + Allocated + ";" + Reserved + ";" + Mono + ";" + MonoHeap + ";" + Unused;
    }
}
