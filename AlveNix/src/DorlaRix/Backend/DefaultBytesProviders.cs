using System;
using System.Collections.Generic;

namespace DorlaRix.Backend
{
	/// <summary>
	/// Byte providers for the primitive types, in the machine's byte order.
	/// </summary>
	internal static class DefaultBytesProviders
	{
		private class Provider<T> : IBytesProvider<T>
		{
			private readonly Func<T, byte[]> getBytes;

			public Provider (Func<T, byte[]> getBytes)
			{
				this.getBytes = getBytes;
			}

			public byte[] GetBytes (T value)
			{
				return getBytes (value);
			}
		}

		private static readonly Dictionary<Type, object> providers = new Dictionary<Type, object> {
			{ typeof(short), new Provider<short> (BitConverter.GetBytes) },
			{ typeof(ushort), new Provider<ushort> (BitConverter.GetBytes) },
			{ typeof(int), new Provider<int> (BitConverter.GetBytes) },
			{ typeof(uint), new Provider<uint> (BitConverter.GetBytes) },
			{ typeof(long), new Provider<long> (BitConverter.GetBytes) },
			{ typeof(ulong), new Provider<ulong> (BitConverter.GetBytes) },
			{ typeof(float), new Provider<float> (BitConverter.GetBytes) },
			{ typeof(double), new Provider<double> (BitConverter.GetBytes) },
			{ typeof(char), new Provider<char> (BitConverter.GetBytes) },
			{ typeof(bool), new Provider<bool> (BitConverter.GetBytes) },
		};

		public static IBytesProvider<T> GetDefaultProvider<T> ()
		{
			object provider;
			if (!providers.TryGetValue (typeof(T), out provider)) {
				throw new NotSupportedException ("No byte provider for " + typeof(T));
			}
			return (IBytesProvider<T>)provider;
		}
	}
}
