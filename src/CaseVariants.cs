using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

public static partial class CaseVariants
{
    /// <summary>
    /// Duplicates are not removed, so text that is already lowercase comes out at least twice.
    /// </summary>
    static IEnumerable<string> GetCaseVariants(string text, CultureInfo culture)
    {
        // This check runs on first enumeration, not when the method is called.
        if (string.IsNullOrEmpty(text))
            yield break;

        yield return text;
        yield return ToTitleCase(text, culture);
        yield return text.ToLower(culture);
        yield return ToSentenceCase(text);
        yield return ToSentenceCase(text).ToLower(culture);
        yield return StripSeparators(text);
        yield return StripSeparators(text).ToLower(culture);
        yield return JoinWords(text);
        yield return JoinWords(ToTitleCase(text, culture));
    }

    /// <summary>
    /// The property whose name, without regard to case, is one of the variants of a data name.
    /// </summary>
    internal static PropertyInfo FindProperty(Type type, string name)
    {
        foreach (string variant in GetCaseVariants(name, CultureInfo.InvariantCulture))
        {
            PropertyInfo property = type.GetProperty(variant, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null)
            {
                return property;
            }
        }
        return null;
    }

    private static readonly char[] separators = { ' ', '_', '-' };

    /// <summary>
    /// Upper-cases the first letter of each word and leaves the others as they are.
    /// </summary>
    static string ToTitleCase(string text, CultureInfo culture)
    {
        char[] chars = text.ToCharArray();
        for (int i = 0; i < chars.Length; i++)
        {
            if (i == 0 || Array.IndexOf(separators, chars[i - 1]) >= 0)
            {
                chars[i] = culture.TextInfo.ToUpper(chars[i]);
            }
        }
        return new string(chars);
    }

    static string ToSentenceCase(string text)
    {
        return text.Substring(0, 1).ToUpperInvariant() + text.Substring(1).ToLowerInvariant();
    }

    static string StripSeparators(string text)
    {
        return string.Concat(text.Split(separators));
    }

    /// <summary>
    /// Drops the separators and upper-cases the first letter of each word after the first, so
    /// first_name gives firstName.
    /// </summary>
    static string JoinWords(string text)
    {
        string[] words = text.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 1; i < words.Length; i++)
        {
            words[i] = char.ToUpperInvariant(words[i][0]) + words[i].Substring(1);
        }
        return string.Concat(words);
    }
}
