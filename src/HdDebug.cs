/*
 * Logs errors to Unity's console; Assert logs only when its condition is false.
 */
using UnityEngine;

public static class HdDebug
{
    public static void Error(string message)
    {
        Debug.LogError(message);
    }

    public static void Assert(bool condition, string message)
    {
        if (!condition) Debug.LogError("Assertion failed:" + message);
    }
}
