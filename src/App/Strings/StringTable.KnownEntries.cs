/*
 * Adds a run of static accessors to the partial StringTable, each returning the string held under
 * its own index: a non-null entry in CachedStrings is returned as is, and only a null slot falls
 * through to DecodeString with that index and two further numbers. The index passed always equals
 * the number in the method name. Across the run the arguments are unbroken: every call's second
 * argument equals the previous call's second plus third, from 75729 up to 77091 plus 12.
 */
namespace App.Strings
{
	internal partial class StringTable
	{
		/// <summary>
		/// First of the run: 75729 plus 25 gives 75754, the second argument of the next accessor,
		/// and the same sum links each pair below.
		/// </summary>
		public static string LoadString3466() => CachedStrings[3466] ?? DecodeString(3466, 75729, 25);

		public static string LoadString3467() => CachedStrings[3467] ?? DecodeString(3467, 75754, 20);

		/// <summary>
		/// The largest third argument here, 842, moves the next call's second argument from 75774
		/// to 76616.
		/// </summary>
		public static string LoadString3468() => CachedStrings[3468] ?? DecodeString(3468, 75774, 842);

		public static string LoadString3469() => CachedStrings[3469] ?? DecodeString(3469, 76616, 20);

		public static string LoadString3470() => CachedStrings[3470] ?? DecodeString(3470, 76636, 16);

		public static string LoadString3471() => CachedStrings[3471] ?? DecodeString(3471, 76652, 9);

		public static string LoadString3472() => CachedStrings[3472] ?? DecodeString(3472, 76661, 6);

		public static string LoadString3473() => CachedStrings[3473] ?? DecodeString(3473, 76667, 6);

		public static string LoadString3474() => CachedStrings[3474] ?? DecodeString(3474, 76673, 6);

		public static string LoadString3475() => CachedStrings[3475] ?? DecodeString(3475, 76679, 6);

		public static string LoadString3476() => CachedStrings[3476] ?? DecodeString(3476, 76685, 6);

		public static string LoadString3477() => CachedStrings[3477] ?? DecodeString(3477, 76691, 9);

		public static string LoadString3478() => CachedStrings[3478] ?? DecodeString(3478, 76700, 9);

		public static string LoadString3479() => CachedStrings[3479] ?? DecodeString(3479, 76709, 9);

		/// <summary>
		/// Neighbours sharing a third argument of 9 have second arguments that climb in equal
		/// steps: 76691, 76700, 76709, 76718 and so on.
		/// </summary>
		public static string LoadString3480() => CachedStrings[3480] ?? DecodeString(3480, 76718, 9);

		public static string LoadString3481() => CachedStrings[3481] ?? DecodeString(3481, 76727, 9);

		public static string LoadString3482() => CachedStrings[3482] ?? DecodeString(3482, 76736, 6);

		public static string LoadString3483() => CachedStrings[3483] ?? DecodeString(3483, 76742, 10);

		public static string LoadString3484() => CachedStrings[3484] ?? DecodeString(3484, 76752, 11);

		public static string LoadString3485() => CachedStrings[3485] ?? DecodeString(3485, 76763, 13);

		public static string LoadString3486() => CachedStrings[3486] ?? DecodeString(3486, 76776, 13);

		public static string LoadString3487() => CachedStrings[3487] ?? DecodeString(3487, 76789, 4);

		public static string LoadString3488() => CachedStrings[3488] ?? DecodeString(3488, 76793, 7);

		/// <summary>
		/// Smallest third argument in the run is 2: 76800 plus 2 gives the 76802 used by
		/// LoadString3490.
		/// </summary>
		public static string LoadString3489() => CachedStrings[3489] ?? DecodeString(3489, 76800, 2);

		public static string LoadString3490() => CachedStrings[3490] ?? DecodeString(3490, 76802, 8);

		public static string LoadString3491() => CachedStrings[3491] ?? DecodeString(3491, 76810, 37);

		public static string LoadString3492() => CachedStrings[3492] ?? DecodeString(3492, 76847, 9);

		public static string LoadString3493() => CachedStrings[3493] ?? DecodeString(3493, 76856, 3);

		public static string LoadString3494() => CachedStrings[3494] ?? DecodeString(3494, 76859, 8);

		public static string LoadString3495() => CachedStrings[3495] ?? DecodeString(3495, 76867, 10);

		public static string LoadString3496() => CachedStrings[3496] ?? DecodeString(3496, 76877, 6);

		public static string LoadString3497() => CachedStrings[3497] ?? DecodeString(3497, 76883, 5);

		public static string LoadString3498() => CachedStrings[3498] ?? DecodeString(3498, 76888, 9);

		/// <summary>
		/// 76897 plus 49 yields 76946, which LoadString3500 passes on.
		/// </summary>
		public static string LoadString3499() => CachedStrings[3499] ?? DecodeString(3499, 76897, 49);

		public static string LoadString3500() => CachedStrings[3500] ?? DecodeString(3500, 76946, 38);

		public static string LoadString3501() => CachedStrings[3501] ?? DecodeString(3501, 76984, 31);

		public static string LoadString3502() => CachedStrings[3502] ?? DecodeString(3502, 77015, 24);

		public static string LoadString3503() => CachedStrings[3503] ?? DecodeString(3503, 77039, 9);

		public static string LoadString3504() => CachedStrings[3504] ?? DecodeString(3504, 77048, 10);

		public static string LoadString3505() => CachedStrings[3505] ?? DecodeString(3505, 77058, 10);

		public static string LoadString3506() => CachedStrings[3506] ?? DecodeString(3506, 77068, 9);

		public static string LoadString3507() => CachedStrings[3507] ?? DecodeString(3507, 77077, 6);

		public static string LoadString3508() => CachedStrings[3508] ?? DecodeString(3508, 77083, 8);

		/// <summary>
		/// Last accessor here; its arguments close the run at 77091 plus 12, that is 77103.
		/// </summary>
		public static string LoadString3509() => CachedStrings[3509] ?? DecodeString(3509, 77091, 12);
	}
}
