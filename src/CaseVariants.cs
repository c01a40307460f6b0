using System;
using System.Collections.Generic;
using System.Globalization;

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
}
