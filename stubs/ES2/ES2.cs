// Stand-in for Easy Save 2 (ES2): each identifier is a file under Application.persistentDataPath holding one value as text.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class ES2
{
    static string PathOf(string identifier) { return Path.Combine(Application.persistentDataPath, identifier); }

    public static void Save<T>(T param, string identifier)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(PathOf(identifier), Convert.ToString(param, CultureInfo.InvariantCulture) ?? string.Empty);
    }

    public static bool Exists(string identifier) { return File.Exists(PathOf(identifier)); }

    public static T Load<T>(string identifier)
    {
        return (T)Convert.ChangeType(File.ReadAllText(PathOf(identifier)), typeof(T), CultureInfo.InvariantCulture);
    }
}
