/*
 * Wraps Unity's console logging so that most calls exist only in builds defining certain compile
 * symbols, while errors and LogAlways always print. A shared static dictionary keyed by
 * caller-chosen strings lets a BeginRecordTime and a later EndRecordTime with the same key report
 * elapsed milliseconds. Each timing entry lives only between those two calls.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

/// <summary>
/// 打印相关辅助类
/// </summary>
public static class LogHelper
{
    /// <summary>
    /// Calls to this method, including evaluation of their arguments, are compiled only when
    /// LOG_ALL or UNITY_EDITOR is defined; skipLog lets a caller silence one call at run time.
    /// </summary>
    [Conditional("LOG_ALL"), Conditional("UNITY_EDITOR")]
    public static void Log(object message, bool skipLog = false)
    {
        if (skipLog)
            return;
        UnityEngine.Debug.Log(message);
    }

    [Conditional("LOG_ALL"), Conditional("UNITY_EDITOR")]
    public static void Log(object message, UnityEngine.Object context, bool skipLog = false)
    {
        if (skipLog)
            return;
        UnityEngine.Debug.Log(message, context);
    }

    [Conditional("LOG_ALL"), Conditional("UNITY_EDITOR")]
    public static void LogWarning(object message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    [Conditional("LOG_ALL"), Conditional("UNITY_EDITOR")]
    public static void LogWarning(object message, UnityEngine.Object context)
    {
        UnityEngine.Debug.LogWarning(message, context);
    }

    /// <summary>
    /// With no Conditional attribute, errors print in every build.
    /// </summary>
    public static void LogError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void LogError(object message, UnityEngine.Object context)
    {
        UnityEngine.Debug.LogError(message, context);
    }

    public static void LogAlways(object message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void LogAlways(object message, UnityEngine.Object context)
    {
        UnityEngine.Debug.Log(message, context);
    }

    #region 仅在编辑器下生效的Log
    /// <summary>
    /// Unlike Log, defining LOG_ALL does not keep these calls; only UNITY_EDITOR does.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void LogEditor(object message, bool skipLog = false)
    {
        if (skipLog)
            return;
        UnityEngine.Debug.Log(message);
    }

    [Conditional("UNITY_EDITOR")]
    public static void LogEditor(object message, UnityEngine.Object context, bool skipLog = false)
    {
        if (skipLog)
            return;
        UnityEngine.Debug.Log(message, context);
    }

    [Conditional("UNITY_EDITOR")]
    public static void LogEditorError(object message)
    {
        UnityEngine.Debug.LogError(message);
    }

    [Conditional("UNITY_EDITOR")]
    public static void LogEditorError(object message, UnityEngine.Object context)
    {
        UnityEngine.Debug.LogError(message, context);
    }
    #endregion

    #region 计时类工具
    /// <summary>
    /// Holds each key's start ticks until EndRecordTime removes it.
    /// </summary>
    public static Dictionary<string, long> dictPrevTimeTicks = new Dictionary<string, long>();

    [Conditional("UNITY_EDITOR"), Conditional("LOG_TIME")]
    public static void BeginRecordTime(string key)
    {

        // A second Begin before End logs an error and keeps the first start time.
        if (dictPrevTimeTicks.ContainsKey(key))
        {
            LogHelper.LogError("重复的key：" + key);
        }
        else
        {
            dictPrevTimeTicks.Add(key, DateTime.Now.Ticks);
        }
    }

    [Conditional("UNITY_EDITOR"), Conditional("LOG_TIME")]
    public static void EndRecordTime(string key)
    {
        // End with no matching Begin does nothing.
        if (!dictPrevTimeTicks.ContainsKey(key))
        {
            return;
        }
        long prevTicks = dictPrevTimeTicks[key];
        long currTicks = DateTime.Now.Ticks;
        // Ticks are 100 ns, so dividing by 10000 gives truncated milliseconds: 25,000 ticks print
        // as 2. LogAlways keeps this output when only LOG_TIME is defined.
        LogHelper.LogAlways("[RecordTime]" + key + ": " + ((currTicks - prevTicks) / 10000) + " 毫秒");

        // Removing the entry lets the same key be timed again.
        dictPrevTimeTicks.Remove(key);
    }
    #endregion
}
