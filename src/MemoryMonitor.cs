using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// In debug builds only, writes one memory line per frame to a timestamped file, together with any
/// log messages received since the previous frame.
/// </summary>
public class MemoryMonitor : MonoBehaviour
{
    private System.IO.StreamWriter m_writer;
    private FileStream m_fileStream;

    private const string FILE_NAME = "MemoryLog";
    private const string FILE_EXT = ".log";

    private string m_currentFilePath;

    private static MemoryMonitor m_instance;

    private string FilePath
    {
        get
        {
            // The timestamp is read on each access, so the path is cached once in
            // m_currentFilePath.
            return Application.persistentDataPath + "/MemoryLogs/" + FILE_NAME + "_" + DateTime.Now.ToString("yyMMdd_HHmmss") + FILE_EXT;
        }
    }

    // Used in determining the memory sample being logged
    private int m_startFrameCount;
    private List<string> m_messages = new List<string>();


    // Called when the script instance is being loaded.
    private void Awake()
    {
        // Outside debug builds the object removes itself, so no file is ever created.
        if (!UnityEngine.Debug.isDebugBuild || (m_instance != null && m_instance != this))
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            m_instance = this;
        }
        Debug.Log("Initializing Memory Monitor");
        DontDestroyOnLoad(gameObject);

        Application.logMessageReceived += HandleLog;
        m_currentFilePath = FilePath;
        Directory.CreateDirectory(Path.GetDirectoryName(m_currentFilePath));
        OpenFile();

        // Subtracting one makes the first sampled frame number 1.
        this.m_startFrameCount = Time.frameCount - 1;

        WriteHeader();
    }

    void OnApplicationPause(bool isPaused)
    {
        if (m_instance != this)
        {
            return;
        }
        if (isPaused)
        {
            Debug.LogWarning("On Pause Start, Closing File");
            // The file is closed during pause and reopened in append mode afterwards, so one
            // session keeps a single file. After StopMonitoring it is closed already.
            if (m_writer != null)
                CloseFile();
        }
        else if (m_writer == null)
        {
            // Only a closed file is reopened: Unity also sends an unpause as the object starts,
            // after Awake opened the file.
            Debug.LogWarning("On Pause End, Opening File");
            OpenFile(true);
        }

    }

    // Called when the script instance is being unloaded
    private void OnDestroy()
    {
        if (m_instance != this)
        {
            return;
        }
        Debug.LogWarning("OnDestroy, closing stream");
        StopMonitoring();
    }

    public void StopMonitoring()
    {
        Application.logMessageReceived -= HandleLog;

        if (m_writer != null)
        {
            CloseFile();
        }
    }

    #region Log-related stuff
    /// <summary>
    ///  Return the contents of the log file
    /// </summary>
    public String GetLog()
    {
        if (string.IsNullOrEmpty(m_currentFilePath))
        {
            // Thrown before Awake has set the path.
            throw new NullReferenceException("Monitoring has not been started yet");
        }
        if (m_writer != null)
        {
            // The file is open for writing while monitoring runs, so StopMonitoring must be called
            // before the log can be read.
            throw new InvalidOperationException("Cannot retrieve log while monitoring");
        }
        return File.ReadAllText(m_currentFilePath);
    }

    /// <summary>
    /// Open a log file; append to the existing file if requested
    /// </summary>
    private void OpenFile(bool append = false)
    {
        if (append)
        {
            m_fileStream = new FileStream(m_currentFilePath, FileMode.Append);
        }
        else
        {
            m_fileStream = new FileStream(m_currentFilePath, FileMode.Create);
        }
        m_writer = new StreamWriter(m_fileStream);
    }

    private void CloseFile()
    {
        m_writer.Close();
        m_fileStream.Close();
        m_writer.Dispose();
        m_fileStream.Dispose();
        m_writer = null;
        m_fileStream = null;
    }

    private void Update()
    {
        WriteToLog(new MemorySample(Time.frameCount - m_startFrameCount, DateTime.Now)
        {
            m_allocated = Profiler.GetTotalAllocatedMemory(),
            m_reserved = Profiler.GetTotalReservedMemory(),
            m_mono = Profiler.GetMonoUsedSize(),
            m_monoHeap = Profiler.GetMonoHeapSize(),
            m_unused = Profiler.GetTotalUnusedReservedMemory()
        });
    }

    #endregion
    #region File Log Helpers

    private void WriteHeader()
    {
        WriteLine(MemorySample.GetHeader());
    }

    private void WriteToLog(MemorySample memorySample)
    {
        // Log messages are collected between frames and joined onto the same line as the sample.
        string line = memorySample.ToString() + ";" + string.Join(";", m_messages.ToArray());
        WriteLine(line);

        // Clear the messages
        if (m_messages.Count > 0)
        {
            m_messages = new List<string>();
        }
    }

    private void WriteLine(string line)
    {
        if (m_writer == null)
        {
            return;
        }
        m_writer.WriteLine(line);
        // Flushes each line so the log survives a crash.
        m_writer.Flush();
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Get the message
        if (type == LogType.Exception)
        {
            // Newlines are replaced so each entry stays on one line of the file.
            m_messages.Add(type + " [" + Time.frameCount + "]:: " + logString.Replace("\n", " \\ ") + " --- [" + stackTrace.Replace("\n", " > ") + "]");
        }
        else
        {
            m_messages.Add(type + " [" + Time.frameCount + "]:: " + logString.Replace("\n", " \\ "));
        }

    }
    #endregion
}
