using System.Collections.Generic;
using App.Common;

namespace Dialogs
{
    /// <summary>
    /// The shop tab (LeaderboardView.Tabs.cs) reads the profile, its rules and entries and the items
    /// with call syntax (Profile.Tier(), it.Name()), while LeaderboardView.cs fills the same members
    /// as properties (loaded.Tier = ...). A type cannot hold a property and a method of one name, so
    /// each read of that form is an extension method returning the property.
    /// </summary>
    internal static class LeaderboardCalls
    {
        public static int Priority(this LeaderboardView.ProfileData p) => p.Priority;
        public static string Label(this LeaderboardView.ProfileData p) => p.Label;
        public static int Tier(this LeaderboardView.ProfileData p) => p.Tier;
        public static string TierLabel(this LeaderboardView.ProfileData p) => p.TierLabel;
        public static bool HasTierLimit(this LeaderboardView.ProfileData p) => p.HasTierLimit;
        public static long MinBytes(this LeaderboardView.ProfileData p) => p.MinBytes;
        public static long MaxBytes(this LeaderboardView.ProfileData p) => p.MaxBytes;
        public static long EndBytes(this LeaderboardView.ProfileData p) => p.EndBytes;
        public static int Weight(this LeaderboardView.ProfileData p) => p.Weight;
        public static long Cap(this LeaderboardView.ProfileData p) => p.Cap;
        public static long Budget(this LeaderboardView.ProfileData p) => p.Budget;
        public static long Reserve(this LeaderboardView.ProfileData p) => p.Reserve;
        public static int Limit(this LeaderboardView.ProfileData p) => p.Limit;
        public static double Ratio(this LeaderboardView.ProfileData p) => p.Ratio;
        public static int Minimum(this LeaderboardView.ProfileData p) => p.Minimum;
        public static int Threshold(this LeaderboardView.ProfileData p) => p.Threshold;
        public static int Window(this LeaderboardView.ProfileData p) => p.Window;
        public static int Timeout(this LeaderboardView.ProfileData p) => p.Timeout;
        public static int Batch(this LeaderboardView.ProfileData p) => p.Batch;
        public static int Retries(this LeaderboardView.ProfileData p) => p.Retries;
        public static int Quota(this LeaderboardView.ProfileData p) => p.Quota;
        public static int Factor(this LeaderboardView.ProfileData p) => p.Factor;
        public static int Spacing(this LeaderboardView.ProfileData p) => p.Spacing;
        public static bool Enabled(this LeaderboardView.ProfileData p) => p.Enabled;
        public static int Mode(this LeaderboardView.ProfileData p) => p.Mode;
        public static bool Verbose(this LeaderboardView.ProfileData p) => p.Verbose;
        public static List<EntryRecord> Entries(this LeaderboardView.ProfileData p) => p.Entries;
        public static List<LeaderboardView.Rating> Rules(this LeaderboardView.ProfileData p) => p.Rules;
        public static List<LeaderboardView.Group> Groups(this LeaderboardView.ProfileData p) => p.Groups;

        public static string Name(this LeaderboardView.Rating r) => r.Name;
        public static bool IsActive(this LeaderboardView.Rating r) => r.IsActive;
        public static string KindName(this LeaderboardView.Rating r) => r.KindName;
        public static int Ceiling(this LeaderboardView.Rating r) => r.Ceiling;
        public static string Summary(this LeaderboardView.Rating r) => r.Summary;
        public static long Amount(this LeaderboardView.Rating r) => r.Amount;
        public static int Cost(this LeaderboardView.Rating r) => r.Cost;
        public static int Reward(this LeaderboardView.Rating r) => r.Reward;
        public static int Penalty(this LeaderboardView.Rating r) => r.Penalty;
        public static int Phase(this LeaderboardView.Rating r) => r.Phase;
        public static int Score(this LeaderboardView.Rating r) => r.Score;
        public static int Bonus(this LeaderboardView.Rating r) => r.Bonus;

        public static int Id(this EntryRecord e) => e.Id;
        public static int Level(this EntryRecord e) => e.Level;

        public static int Id(this ItemData i) => i.Id;
        public static string Title(this ItemData i) => i.Title;
        public static long Previous(this ItemData i) => i.Previous;
        public static long Current(this ItemData i) => i.Current;
        public static long Target(this ItemData i) => i.Target;
        public static int Hours(this ItemData i) => i.Hours;
    }
}
