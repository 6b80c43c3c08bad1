/*
 * Folds text for comparison: it lowercases, replaces đ with d and removes other diacritics by
 * decomposing and dropping combining marks, so "Čišćenje" gives "ciscenje".
 */
using System;
using System.Globalization;
using System.Text;

namespace DalviZo
{
    internal static class Text
    {
        /// <summary>Mala slova bez hrvatske dijakritike (đ → d).</summary>
        public static string Fold(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // đ has no decomposition, which is why it is replaced explicitly.
            string n = s.ToLowerInvariant().Replace('đ', 'd').Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(n.Length);
            foreach (char c in n)
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
            return sb.ToString();
        }
    }
}
