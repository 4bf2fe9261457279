/*
 * Counts the items of a non-generic sequence by enumerating it once.
 */
using System.Collections;


namespace Obtanix.Settings {
	internal static class EnumerableExtensions {
		public static int Count(this IEnumerable source) {
			int result = 0;
			foreach (var i in source) {
				result++;
			}
			return result;
		}
	}
}
