using System;

namespace Briraria.Delo.Utils
{
	/// <summary>
	/// Обертка для оригинального Impersonator
	/// </summary>
	public class ImpersonatorDI
	{
		public static Func<Func<Object>, string, string, string, Object> Impl
		{
			get;
			set;
		}

		/// <summary>
		/// Передает выполнение функции пользователю с заданными параметрами
		/// </summary>
		public static T RunImpersonated<T>(Func<Object> func, string userName, string userDomain, string userPassword)
		{
			// Throws InvalidCastException if the result is not a T.
			return (T)Impl(func, userName, userDomain, userPassword);
		}

        static ImpersonatorDI()
		{
            // By default the credentials are ignored and func runs as the current identity.
            Impl = (f,un,ud,up) => f();
		}
	}
}
