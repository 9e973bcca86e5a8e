namespace App.Common
{
    /// <summary>
    /// Text search that also matches Hangul syllables by their initial consonant: a query of
    /// initial consonants (choseong) finds the words that start with those sounds. Letters are
    /// compared without case.
    /// </summary>
    public static class HangulText
    {
        private const char FirstSyllable = '\uAC00';
        private const char LastSyllable = '\uD7A3';
        private const int SyllablesPerInitial = 21 * 28;

        /// <summary>The 19 initial consonants as compatibility jamo, in syllable order.</summary>
        private static readonly char[] Initials =
        {
            '\u3131', '\u3132', '\u3134', '\u3137', '\u3138', '\u3139', '\u3141', '\u3142', '\u3143', '\u3145',
            '\u3146', '\u3147', '\u3148', '\u3149', '\u314A', '\u314B', '\u314C', '\u314D', '\u314E'
        };

        public static bool ContainsInitials(string a, string b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            for (int start = 0; start + b.Length <= a.Length; start++)
            {
                if (MatchesAt(a, start, b))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool StartsWithInitials(string a, string b)
        {
            return a != null && b != null && b.Length <= a.Length && MatchesAt(a, 0, b);
        }

        private static bool MatchesAt(string text, int start, string query)
        {
            for (int i = 0; i < query.Length; i++)
            {
                if (!CharMatches(text[start + i], query[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool CharMatches(char t, char q)
        {
            if (char.ToLowerInvariant(t) == char.ToLowerInvariant(q))
            {
                return true;
            }
            return t >= FirstSyllable && t <= LastSyllable && Initials[(t - FirstSyllable) / SyllablesPerInitial] == q;
        }
    }
}
