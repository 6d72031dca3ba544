/*
 * Process-wide store for passwords keyed by identifier. Add stores a value only when the key is
 * absent and returns false for a duplicate. Retrieve removes the entry as it reads it, so a second
 * Retrieve returns null.
 */
using System.Collections.Concurrent;

namespace jalriZa.API.Utopia.Logic
{
	public class RoutedPasswordManager
	{
		private static ConcurrentDictionary<string, string> routedPasswordCache = new ConcurrentDictionary<string, string>();

		public static bool Add(string identifier, string password)
		{
			return routedPasswordCache.TryAdd(identifier, password);
		}

		public static string Retrieve(string identifier)
		{
			string password = null;

			try
			{
				routedPasswordCache.TryRemove(identifier, out password);
			}
			catch
			{
				// -- do nothing
			}
			return password;
		}
	}
}
