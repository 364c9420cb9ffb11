using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

namespace Briraria.Delo.Utils
{
	/// <summary>
	/// Хэш пароля и подтверждение.
	/// </summary>
	public static class PasswordHashHelper
	{
		/// <summary>
		/// Исключение PasswordHashHelper
		/// </summary>
		public class PasswordHashHelperException: Exception
		{
			public PasswordHashHelperException(string message) : base(message)
			{
			}
		}

		/// <summary>
		/// Типы для вычисления хеша.
		/// Значение - это значение первого символа хеша.
		/// </summary>
		public enum HashTypes
		{
			/// <summary>
			/// The enum value is the character stored first in every hash. A new type needs its own
			/// character and an entry in _dictDesc.
			/// </summary>
			Rfc2898_20_20 = '.',
		}

		/// <summary>
		/// Описание какого-либо типа хеширования.
		/// </summary>
		private class HashTypeDesc
		{
			/// <summary>
			/// Размер соли в байтах
			/// </summary>
			internal int SaltLength { get; set; }
			/// <summary>
			/// Размер хеша в байтах
			/// </summary>
			internal int HashLength { get; set; }
			/// <summary>
			/// Количество итераций для рассчета хеша
			/// </summary>
			internal int AlgorithmIterations { get; set; }

			/// <summary>
			/// Длина Base64-строки, получающейся из заданного количества байтов.
			/// </summary>
			private static int UUELength(int bytesLength)
			{
				// Base64 emits 4 characters per started 3-byte group, so 20 bytes give (6 + 1) * 4
				// = 28.
				return (bytesLength / 3 + (bytesLength % 3 > 0 ? 1 : 0)) * 4;
			}

			/// <summary>
			/// Количество символов дополнения '=' в конце Base64-строки,
			/// получающейся из сообщения заданной длины.
			/// </summary>
			/// <param name="length">Длина кодируемого сообщения</param>
			/// <returns>Количество символов дополнения.</returns>
			private static int UUEBackSymbols(int length)
			{
				// 20 bytes leave 20 % 3 = 2, so one '=' is appended.
				return (3 - length % 3) % 3;
			}

			/// <summary>
			/// Длина соли в Base64 с учетом дополнения
			/// </summary>
			internal int UUESaltLength
			{
				get
				{
					return UUELength(SaltLength);
				}
			}

			/// <summary>
			/// Длина хеша в Base64 с учетом дополнения
			/// </summary>
			internal int UUEHashLength
			{
				get
				{
					return UUELength(HashLength);
				}
			}

			/// <summary>
			/// Количество символов, отсекаемых от Base64-представления соли
			/// </summary>
			internal int UUEBackSymbolsSaltLength
			{
				get
				{
					return UUEBackSymbols(SaltLength);
				}
			}

			/// <summary>
			/// Количество символов, отсекаемых от Base64-представления хеша
			/// </summary>
			internal int UUEBackSymbolsHashLength
			{
				get
				{
					return UUEBackSymbols(HashLength);
				}
			}

			/// <summary>
			/// Длина соли в сохраняемом в БД представлении
			/// </summary>
			internal int StrSaltLength
			{
				get
				{
					// Padding is not stored, so a 20-byte salt takes 28 - 1 = 27 characters. The
					// hash length works out the same way.
					return UUESaltLength - UUEBackSymbolsSaltLength;
				}
			}

			/// <summary>
			/// Длина хеша в сохраняемом в БД представлении
			/// </summary>
			internal int StrHashLength
			{
				get
				{
					return UUEHashLength - UUEBackSymbolsHashLength;
				}
			}
		}

		/// <summary>
		/// Описания для методов хеширования.
		/// -- Длина соли, хеша -- количество байтов в результате операций
		/// -- Количество итераций -- параметр алгоритма
		/// </summary>
		static Dictionary<HashTypes, HashTypeDesc> _dictDesc =
		new Dictionary<HashTypes, HashTypeDesc>
		{
			{HashTypes.Rfc2898_20_20, new HashTypeDesc { SaltLength = 20, HashLength = 20, AlgorithmIterations = 1996 }}
		};

		private static HashTypes GetCurrentHashType()
		{
			return HashTypes.Rfc2898_20_20;
		}

		private static HashTypes DetectHashType(char c)
		{
			foreach (var type in Enum.GetValues(typeof(HashTypes)).Cast<HashTypes>())
			{
				if (c == (char)type)
					return type;
			}
			throw new PasswordHashHelperException("Недопустимый символ в хеше пароля.");
		}

        private static HashTypeDesc GetHashTypeDesc(HashTypes hashType)
		{
			HashTypeDesc desc;
			if (_dictDesc.TryGetValue(hashType, out desc))
				return desc;
			throw new PasswordHashHelperException("Неподдерживаемый алгоритм хешировния.");
		}

        private static string ComputePasswordHash(HashTypes hashType, byte[] salt, string password)
		{
			var hashTypeDesc = GetHashTypeDesc(hashType);
			// Salt length, hash length and iteration count are part of every stored value.
			// Changing them breaks existing hashes unless a new type character is added.
			using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, hashTypeDesc.AlgorithmIterations))
			{
				var hashFull = Convert.ToBase64String(pbkdf2.GetBytes(hashTypeDesc.HashLength));
				if (hashFull.Length != hashTypeDesc.UUEHashLength)
					throw new PasswordHashHelperException("Ошибка длины получившейся строки.");
				// Drops the trailing '=' so the stored hash is 27 characters.
				return hashFull.Substring(0, hashTypeDesc.StrHashLength);
			}
		}

		/// <summary>
		/// Вычисляет хэш для пароля по текущему механизму хеширования
		/// </summary>
		/// <param name="password">Пароль</param>
		/// <returns>Строка из признака типа хеша, соли и хеша</returns>
		public static string NewDbHash(string password)
		{
            // Получаем параметры хеширования
			var hashType = GetCurrentHashType();
			var hashTypeDesc = GetHashTypeDesc(hashType);
			// Получаем соль
			var salt = new byte[hashTypeDesc.SaltLength];
			string saltStr;
			using (var ra = new RNGCryptoServiceProvider())
			{
				ra.GetBytes(salt);
				saltStr = Convert.ToBase64String(salt);
				if (saltStr.Length != hashTypeDesc.UUESaltLength)
					throw new PasswordHashHelperException("Ошибка длины получившейся строки.");
			}

			// The layout is the type character, a 27-character salt and a 27-character hash, 55
			// characters in total. ConfirmPassword relies on these fixed widths.
			return ((char)hashType) + saltStr.Substring(0, hashTypeDesc.StrSaltLength)
				+ ComputePasswordHash(hashType, salt, password);
		}

		/// <summary>
		/// Проверяет соотвествует пароль хешу
		/// </summary>
		/// <param name="dbHash">Предыдущий хэш</param>
		/// <param name="password">Пароль</param>
		public static bool ConfirmPassword(string dbHash, string password)
		{
			// A null or empty dbHash fails here, before the length check. An unknown first
			// character throws PasswordHashHelperException.
			HashTypes hashType = DetectHashType(dbHash[0]);
			var hashTypeDesc = GetHashTypeDesc(hashType);
			if ((1 + hashTypeDesc.StrSaltLength + hashTypeDesc.StrHashLength) != dbHash.Length)
				throw new PasswordHashHelperException("Ошибка длины проверяемого хеша.");
			// Соль закавычена Base64 без =
			// Дополняем соль символами '=' и Base64-раскодируем
			var saltStr = dbHash.Substring(1, hashTypeDesc.StrSaltLength) + new String('=', hashTypeDesc.UUEBackSymbolsSaltLength);
			// The recomputed hash comes back already stripped of padding, so it compares directly
			// with the stored tail.
			return dbHash.Substring(1 + hashTypeDesc.StrSaltLength) == ComputePasswordHash(hashType, Convert.FromBase64String(saltStr), password);
		}
	}
}
