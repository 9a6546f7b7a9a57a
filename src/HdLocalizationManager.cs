using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// Looks texts up in the Localization table of Resources; a key with no entry answers itself.
/// </summary>
public class HdLocalizationManager : Singleton<HdLocalizationManager>
{
    private Dictionary<string, string> _table;

    public string Localize(string key)
    {
        if (_table == null)
        {
            _table = JsonSerializer.Deserialize<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization").text);
        }
        string text;
        return _table.TryGetValue(key, out text) ? text : key;
    }
}
