/*
 * Ref-field helpers: Create builds a new T only when the field is null, and Dispose disposes a
 * non-null value and then resets the field to default.
 */
using System;

namespace Peglin.Achievements {
	public static class Listener
	{
		public static void Create<T>(ref T listener) where T : new()
		{
			if (listener == null) {
				listener = new T();
			}
		}

		public static void Dispose<T>(ref T listener) where T : IDisposable
		{
			if (listener != null) {
				listener.Dispose();
			}

			listener = default;
		}
	}
}
