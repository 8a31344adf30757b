// Stand-in for the third-party in-game log viewer (Reporter): it keeps what is logged and, when
// ReporterGUI draws it, writes the messages logged since its last draw to standard output.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    private readonly List<string> logs_ = new List<string>();
    private int drawn_count_;

    void Awake()
    {
        Application.RegisterLogCallback(on_log);
        gameObject.AddComponent<ReporterGUI>();
    }

    private void on_log(string condition, string stackTrace, LogType type)
    {
        lock (logs_)
        {
            logs_.Add(string.Format("[Reporter] {0}: {1}", type, condition));
        }
    }

    public void OnGUIDraw()
    {
        lock (logs_)
        {
            for (; drawn_count_ < logs_.Count; drawn_count_++)
            {
                Console.Out.WriteLine(logs_[drawn_count_]);
            }
        }
    }
}

/// <summary>
/// Stand-in: nothing is called on it.
/// </summary>
public class ReporterMessageReceiver : MonoBehaviour
{
}
