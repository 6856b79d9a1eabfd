using System;
using System.Collections.Generic;

namespace Backpack
{
	// Finds the game's services by type; the game registers them as it starts.
	public static class Locator
	{
		static readonly Dictionary<Type, object> services_ = new Dictionary<Type, object>();

		public static void Register<T>(T service)
		{
			services_[typeof(T)] = service;
		}

		public static T Resolve<T>()
		{
			object service;
			return services_.TryGetValue(typeof(T), out service) ? (T)service : default(T);
		}
	}
}
