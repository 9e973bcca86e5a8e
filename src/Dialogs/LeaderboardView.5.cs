/*
 * Nested helper that tests items against a stored criterion pair.
 */
using System.Collections.Generic;
using App.Common;

namespace Dialogs
{
    public partial class LeaderboardView : BaseForm
    {
        private sealed class EntryMatcher
        {
            public KeyValuePair<int, int> Criterion;

            /// <summary>
            /// True when the item's Id equals Criterion.Key; Criterion.Value is not consulted.
            /// </summary>
            internal bool Matches(ItemData a)
            {
                return a.Id == Criterion.Key;
            }
        }
    }
}
