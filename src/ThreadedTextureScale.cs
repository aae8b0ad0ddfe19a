using System;
using System.Threading;
using UnityEngine;

/// <summary> Threaded texture scale. </summary>
public class ThreadedTextureScale {
    /// <summary> Arguments of a thread to run. </summary>
    public class ThreadData {
        // public members
        public int startLine;
        /// <summary>
        /// End of the row range, exclusive: a thread fills target rows startLine to endLine - 1.
        /// </summary>
        public int endLine;


        /// <summary> Initializes a new instance of the ThreadData class. </summary>
        /// <param name="s">    start line. </param>
        /// <param name="e">    end line. </param>
        public ThreadData(int s, int e) {
            startLine = s;
            endLine = e;
        }
    }

    // private members
    private Texture2D m_source;

    private Texture2D m_target;

    private Color32[] m_texColors;

    private Color32[] m_newColors;

    private int m_sourceWidth;

    private float m_ratioX;

    private float m_ratioY;

    private int m_targetWidth;

    /// <summary>
    /// Each worker increments this under m_mutex. The coroutine polls it until it reaches the
    /// thread count.
    /// </summary>
    private int finishCount;

    private Mutex m_mutex;

    private bool m_useBilinear;

    private int m_newWidth;

    private int m_newHeight;

    /// <summary> Initializes a new instance of the ThreadedTextureScale class. </summary>
    /// <param name="source">       Source for the texture. </param>
    /// <param name="target">       Destination texture. </param>
    /// <param name="newWidth">     Width of the new texture. </param>
    /// <param name="newHeight">    Height of the new texture. </param>
    /// <param name="useBilinear">  True to use bilinear. </param>
    public ThreadedTextureScale(Texture2D source, Texture2D target, int newWidth, int newHeight,
        bool useBilinear = true) {
        m_useBilinear = useBilinear;
        m_newWidth = newWidth;
        m_newHeight = newHeight;
        this.m_source = source;
        this.m_target = target;
        // Source pixels are copied here on the calling thread, because Texture2D must not be read
        // from worker threads. Changes to the source after construction are not seen.
        this.m_texColors = m_source.GetPixels32();
        // Row-major, in GetPixels32 order; e.g. a 64x32 target needs 2048 entries.
        this.m_newColors = new Color32[m_newWidth * m_newHeight];
    }

    /// <summary>
/// Scales a texture with bilinear interpolation. Once scaling is done the callback is called
/// and a garbage collection is run.
/// </summary>
/// <param name="source">   Source texture. </param>
/// <param name="target">   Target texture. </param>
/// <param name="newWidth"> Width of the new. </param>
/// <param name="newHeight">    Height of the new. </param>
/// <param name="callback"> Called with the target texture. </param>
    public static void Bilinear(Texture2D source, Texture2D target, int newWidth, int newHeight, Action<Texture2D> callback) {
        Rescale(source, target, newWidth, newHeight,
          (Texture2D txt) => {
              callback(txt);
              // The second collection reclaims objects whose finalizers ran during the wait.
              GC.Collect();
              GC.WaitForPendingFinalizers();
              GC.Collect();
          });
    }

    /// <summary>
    /// Runs threaded texture scale and calls callback once completed
    /// </summary>
    /// <param name="source">       Source for the base texture. </param>
    /// <param name="target">       Target target texture. </param>
    /// <param name="newWidth">     Width of the new texture. </param>
    /// <param name="newHeight">    Height of the new texture. </param>
    /// <param name="callback">Target target texture</param>
    private static void Rescale(Texture2D source, Texture2D target, int newWidth, int newHeight, Action<Texture2D> callback) {
        ThreadedTextureScale scaler = new ThreadedTextureScale(source, target, newWidth, newHeight);
        // ThreadedScale(1) puts all target rows on a single worker thread.
        CoroutineHelper.Start(scaler.ThreadedScale(1), () => callback(target));
    }

    /// <summary> Gets preferred number of threads. </summary>
    /// <returns> The preferred number of threads. </returns>
    private int GetPreferredNumberOfThreads() {
        return Mathf.Min(SystemInfo.processorCount, m_newHeight);
    }

    /// <summary> Preparations for the threaded scaling. </summary>
    private void Prepare() {
        if (m_useBilinear) {
            // Bilinear uses (source - 1) / new, so xFloor + 1 stays inside the source. E.g. width
            // 101 scaled to 50 gives 2.0, and x = 49 blends source pixels 98 and 99. A source of
            // size 1 gives a ratio of 0.
            this.m_ratioX = 1.0f / ((float)m_newWidth / (m_source.width - 1));
            this.m_ratioY = 1.0f / ((float)m_newHeight / (m_source.height - 1));
        } else {
            // Point sampling uses source / new. E.g. 100 to 50 gives 2.0, so target pixel x reads
            // source pixel 2x.
            this.m_ratioX = ((float)m_source.width) / m_newWidth;
            this.m_ratioY = ((float)m_source.height) / m_newHeight;
        }

        // Widths are cached in plain fields so the workers never touch Texture2D properties.
        m_sourceWidth = m_source.width;
        m_targetWidth = m_newWidth;
    }

    /// <summary>
    /// Iterator to start a threaded texture scale and wait for it to finish yielding
    /// </summary>
    /// <param name="threads">  The number of threads. </param>
    /// <returns> An enumerator that allows foreach to be used to process threaded scale in this
    /// collection. 
    /// </returns>
    public System.Collections.IEnumerator ThreadedScale(int threads) {
        Prepare();

        int slice = m_newHeight / threads;

        finishCount = 0;
        // The mutex is created once and reused for later calls on the same scaler.
        if (m_mutex == null) {
            m_mutex = new Mutex(false);
        }

        threads = Mathf.Max(1, threads);

        for (int i = 0; i < threads; i++) {
            // The last thread also takes the rows left over when threads does not divide the height.
            ThreadData threadData = new ThreadData(slice * i,
                                                   i == threads - 1 ? m_newHeight : (i + 1) * slice);

            // Workers only read m_texColors and each writes only its own rows of m_newColors, so
            // only the finish counter needs the lock.
            ParameterizedThreadStart ts = m_useBilinear ? new
                ParameterizedThreadStart(BilinearScale) : new ParameterizedThreadStart(PointScale);

            Thread thread = new Thread(ts);
            thread.Start(threadData);
        }

        while (finishCount < threads) {
            yield return new WaitForEndOfFrame();
        }


        // Texture2D calls happen on the main thread, after every worker has finished. Resize
        // leaves the contents undefined and sets the size SetPixels32 expects, so it must come
        // first. Apply then uploads the pixels.
        m_target.Resize(m_newWidth, m_newHeight);
        m_target.SetPixels32(m_newColors);
        m_target.Apply();
    }

    /// <summary> does bilinear scaling in a thread. </summary>
    /// <param name="obj">  ThreadData object representing the part to run. </param>
    private void BilinearScale(System.Object obj) {
        ThreadData threadData = (ThreadData)obj;
        for (var y = threadData.startLine; y < threadData.endLine; y++) {
            // yFloor + 1 is read without clamping; the (source - 1) ratio from Prepare keeps it
            // inside the source.
            int yFloor = (int)Mathf.Floor(y * m_ratioY);
            var y1 = yFloor * m_sourceWidth;
            var y2 = (yFloor + 1) * m_sourceWidth;
            var yw = y * m_targetWidth;

            for (var x = 0; x < m_targetWidth; x++) {
                int xFloor = (int)Mathf.Floor(x * m_ratioX);
                // Fractional position between source columns xFloor and xFloor + 1, in [0, 1).
                var xLerp = x * m_ratioX - xFloor;

                m_newColors[yw + x] = TextureScaleUtil.ColorLerpUnclamped(
                    TextureScaleUtil.ColorLerpUnclamped(m_texColors[y1 + xFloor], m_texColors[y1 + xFloor + 1], xLerp),
                    TextureScaleUtil.ColorLerpUnclamped(m_texColors[y2 + xFloor], m_texColors[y2 + xFloor + 1], xLerp),
                    y * m_ratioY - yFloor);
            }
        }

        m_mutex.WaitOne();
        finishCount++;
        m_mutex.ReleaseMutex();
    }

    /// <summary> does point scaling in a thread. </summary>
    /// <param name="obj">  ThreadData object representing the part to run. </param>
    private void PointScale(System.Object obj) {
        ThreadData threadData = (ThreadData)obj;
        for (var y = threadData.startLine; y < threadData.endLine; y++) {
            // Source row index times source width gives the offset of that row's first pixel.
            int thisY = (int)(m_ratioY * y) * m_sourceWidth;
            var yw = y * m_targetWidth;
            for (var x = 0; x < m_targetWidth; x++) {
                // Truncation picks the lower neighbouring source pixel.
                m_newColors[yw + x] = m_texColors[(int)(thisY + m_ratioX * x)];
            }
        }

        m_mutex.WaitOne();
        finishCount++;
        m_mutex.ReleaseMutex();
    }
}

/// <summary>
/// Same sampling as ThreadedTextureScale, run synchronously on the calling thread with no
/// coroutine. Unity requires that to be the main thread.
/// </summary>
public class NonThreadedTextureScaler {
    private bool m_useBilinear;
    private int m_newWidth;
    private int m_newHeight;
    private Texture2D m_source;
    private Texture2D m_target;
    private Color32[] texColors;
    private Color32[] newColors;
    private int sourceWidth;
    private int targetWidth;
    private float ratioX;
    private float ratioY;

    public NonThreadedTextureScaler(Texture2D source, Texture2D target, int newWidth, 
        int newHeight, bool useBilinear = true) {
        m_newHeight = newHeight;
        m_newWidth = newWidth;
        m_source = source;
        m_target = target;
        m_useBilinear = useBilinear;

        m_newWidth = newWidth;
        m_newHeight = newHeight;
        // Source pixels are read here, so later changes to the source are not seen by Rescale.
        Prepare();
    }

    /// <summary>
    /// Scales a texture with bilinear interpolation and calls the callback once done.
    /// </summary>
    /// <param name="source">   Source texture. </param>
    /// <param name="target">   Target texture. </param>
    /// <param name="newWidth"> Width of the new. </param>
    /// <param name="newHeight">    Height of the new. </param>
    /// <param name="callback"> Called with the target texture. </param>
    public static void Bilinear(Texture2D source, Texture2D target, int newWidth, 
        int newHeight, Action<Texture2D> callback = null) {
        
        var scaler = new NonThreadedTextureScaler(source, target, newWidth, newHeight, true);
        scaler.Rescale(callback);
    }

    private int Prepare() {
        texColors = m_source.GetPixels32();
        newColors = new Color32[m_newWidth * m_newHeight];
        if (m_useBilinear) {
            ratioX = 1.0f / ((float)m_newWidth / (m_source.width - 1));
            ratioY = 1.0f / ((float)m_newHeight / (m_source.height - 1));
        } else {
            ratioX = ((float)m_source.width) / m_newWidth;
            ratioY = ((float)m_source.height) / m_newHeight;
        }

        sourceWidth = m_source.width;
        targetWidth = m_newWidth;
        
        return Mathf.Min(SystemInfo.processorCount, m_newHeight);
    }

    public void Rescale(Action<Texture2D> callback = null) {
        if (m_useBilinear) {
            BilinearScale();
        } else {
            PointScale();
        }

        // The target is written only after the full pass. Resize must precede SetPixels32 so the
        // array length matches.
        m_target.Resize(m_newWidth, m_newHeight);
        m_target.SetPixels32(newColors);
        m_target.Apply();

        // The callback is optional; the target is updated either way.
        if (callback != null) {
            callback(m_target);
        }
        
    }

    /// <summary> does bilinear scaling. </summary>
    private void BilinearScale() {
        for (var y = 0; y < m_newHeight; y++) {
            int yFloor = (int)Mathf.Floor(y * ratioY);
            var y1 = yFloor * sourceWidth;
            var y2 = (yFloor + 1) * sourceWidth;
            var yw = y * targetWidth;

            for (var x = 0; x < targetWidth; x++) {
                int xFloor = (int)Mathf.Floor(x * ratioX);
                var xLerp = x * ratioX - xFloor;

                newColors[yw + x] = TextureScaleUtil.ColorLerpUnclamped(
                    TextureScaleUtil.ColorLerpUnclamped(texColors[y1 + xFloor], texColors[y1 + xFloor + 1], xLerp),
                    TextureScaleUtil.ColorLerpUnclamped(texColors[y2 + xFloor], texColors[y2 + xFloor + 1], xLerp),
                    y * ratioY - yFloor);
            }
        }
    }

    /// <summary> does point scaling. </summary>
    private void PointScale() {
        for (var y = 0; y < m_newHeight; y++) {
            int thisY = (int)(ratioY * y) * sourceWidth;
            var yw = y * targetWidth;
            for (var x = 0; x < targetWidth; x++) {
                newColors[yw + x] = texColors[(int)(thisY + ratioX * x)];
            }
        }
    }
}
