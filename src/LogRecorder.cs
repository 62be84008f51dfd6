/*
 * When active is true, empties the previous log file in persistentDataPath at load, then appends
 * every Unity log message with a timestamp, its type and the stack trace. When active is false,
 * nothing is subscribed or recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class LogRecorder
{
    private static bool active = false;
    private static string logName = "log.txt";
    private static string logPath;
    private static bool deletePreviousLog = true;

    /// <summary>
    /// Runs once when the game loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethodAttribute]
    static void Initialize()
    {
        if (!active)
        {
            return;
        }
        logPath = Path.Combine(Application.persistentDataPath, logName);
        if (System.IO.File.Exists(logPath) && deletePreviousLog)
        {
            // Truncates the existing file rather than deleting it.
            System.IO.File.WriteAllText(logPath, String.Empty);
        }
        Application.logMessageReceived += HandleLog;

        Debug.Log(String.Format("[LogRecorder] Activated at: {0}", System.DateTime.Now));
    }
    private static void HandleLog(string message, string stackTrace, LogType type)
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(String.Format("[{0}] ({1}) ", System.DateTime.Now, type));
        sb.Append(message);
        sb.Append("\n" + stackTrace);
        StoreLog(sb.ToString());
    }
    /// <summary>
    /// Reads the whole file back and rewrites it with the new entry after a newline, so each write
    /// costs more as the log grows.
    /// </summary>
    private static void StoreLog(string log)
    {
        if (!System.IO.File.Exists(logPath))
        {
            System.IO.File.Create(logPath).Dispose();
            System.IO.File.WriteAllText(logPath, log);
        }
        else
        {
            StringBuilder sb = new StringBuilder(System.IO.File.ReadAllText(logPath));
            sb.Append("\n" + log);
            System.IO.File.WriteAllText(logPath, sb.ToString());
        }
    }
}
