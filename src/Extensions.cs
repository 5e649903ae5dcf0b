using System;
using System.Collections.Generic;
using System.Linq;

namespace GALVOTIX.Authenticator;

public static class Extensions
{
    public static string UrlDecode(string text)
    {
        return System.Web.HttpUtility.UrlDecode(text);
    }

    /// <summary>
    /// Serves strings too, as a sequence of characters.
    /// </summary>
    public static bool IsEmpty<T>(this IEnumerable<T> source)
    {
        return !source.Any();
    }

    /// <summary>
    /// A null string counts as empty.
    /// </summary>
    public static bool IsNotEmpty(this string? text)
    {
        return !string.IsNullOrEmpty(text);
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
        foreach (var item in source)
        {
            action(item);
        }
    }
}
