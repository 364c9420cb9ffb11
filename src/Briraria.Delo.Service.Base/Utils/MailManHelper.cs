using System;
using System.IO;

namespace Briraria.Delo.Utils
{
	/// <summary>
	/// Настройки SMTP-сервера.
	/// </summary>
	public class SmtpSettings
	{
		/// <summary>
		/// Хост.
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// Порт.
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// Метод авторизации.
		/// </summary>
		public string AuthMethod { get; set; }

		/// <summary>
		/// Соединение защищённо, тип соединения SSL/TLS.
		/// </summary>
		public bool Ssl { get; set; }

		/// <summary>
		/// Соединение защищённо, команда STARTTLS
		/// </summary>
		public bool StartTLS { get; set; }

		/// <summary>
		/// Логин.
		/// </summary>
		public string Username { get; set; }

		/// <summary>
		/// Пароль.
		/// </summary>
		public string Password { get; set; }
	}

	/// <summary>
	/// Настройки POP-сервера.
	/// </summary>
	public class PopSettings
	{
		/// <summary>
		/// Хост.
		/// </summary>
		public string Host { get; set; }

		/// <summary>
		/// Порт.
		/// </summary>
		public int Port { get; set; }

		/// <summary>
		/// Соединение защищённо, тип соединения SSL/TLS.
		/// </summary>
		public bool Ssl { get; set; }

		/// <summary>
		/// Логин.
		/// </summary>
		public string Login { get; set; }

		/// <summary>
		/// Пароль.
		/// </summary>
		public string Password { get; set; }
	}

	/// <summary>
	/// Вспомогательный класс для работы с любыми IMail.
	/// </summary>
	[Obsolete("Рекомендуется использовать Briraria.Platform.Notification.Email.MailManHelper")]
	public class MailManHelper
	{
		private SmtpSettings _smtpSettings;
		private PopSettings _popSettings;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="settings">Настройки для SMTP-сервера.</param>
		public MailManHelper(SmtpSettings settings)
		{
			_smtpSettings = settings;
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="settings">Настройки для POP-сервера.</param>
		public MailManHelper(PopSettings settings)
		{
			_popSettings = settings;
		}

		/// <summary>
		/// Получить настроенный интерфейс работы с почтой.
		/// </summary>
		/// <returns>Интерфейс работы с почтой.</returns>
		private Chilkat.MailMan GetMailman()
		{
			Chilkat.MailMan mailMan = new Chilkat.MailMan();
			mailMan.UnlockComponent("CHILKAT_UNLOCK_CODE");
			// Each constructor sets exactly one of the settings objects, so this picks SMTP or POP
			// mode. A null SMTP settings object falls through to the POP branch.
			if (_smtpSettings != null)
			{
				mailMan.SmtpHost = _smtpSettings.Host;
				mailMan.SmtpPort = _smtpSettings.Port;
				mailMan.SmtpAuthMethod = _smtpSettings.AuthMethod;
				mailMan.SmtpSsl = _smtpSettings.Ssl;
				mailMan.StartTLS = _smtpSettings.StartTLS;
				mailMan.ConnectTimeout = 180;
				mailMan.ReadTimeout = 180;
				// With no auth method, no SMTP credentials are set at all.
				if (_smtpSettings.AuthMethod != null)
					ValidateAuthMethod(mailMan, _smtpSettings.AuthMethod, _smtpSettings.Username, _smtpSettings.Password);
				return mailMan;
			}
			else
			{
				mailMan.MailHost = _popSettings.Host;
				mailMan.MailPort = _popSettings.Port;
				mailMan.PopSsl = _popSettings.Ssl;
				mailMan.PopUsername = _popSettings.Login;
				mailMan.PopPassword = _popSettings.Password;
				return mailMan;
			}
		}

		/// <summary>
		/// Проверяет настройки метода авторизации.
		/// </summary>
		/// <param name="mailMan">Интерфейс работы с почтой.</param>
		/// <param name="method">Название метода</param>
		/// <param name="username">Имя пользователя, для NTLM (DOMAIN\USERNAME или USERNAME@ДОМЕН)</param>
		/// <param name="password">Пароль.</param>
		private void ValidateAuthMethod(Chilkat.MailMan mailMan, string method, string username, string password)
		{
			string[] splitDomain;
			// The match ignores case. "NONE" and an empty string both leave credentials unset. Any
			// other value throws.
			switch (method.ToUpper())
			{
				case ("NTLM"):
					// "CORP\ivan" gives domain "CORP" and user "ivan". A name without a backslash,
					// including the "USERNAME@DOMAIN" form, goes through whole with an empty
					// domain. Parts after a second backslash are dropped.
					splitDomain = username.Split(new string[] { "\\" }, StringSplitOptions.None);
					string smtpLoginDomain = splitDomain.Length > 1 ? splitDomain[0] : "";
					string smtpUsername = splitDomain.Length > 1 ? splitDomain[1] : username;

					mailMan.SmtpLoginDomain = smtpLoginDomain;
					mailMan.SmtpUsername = smtpUsername;
					mailMan.SmtpPassword = password;
					break;
				case ("LOGIN"):
					mailMan.SmtpUsername = username;
					mailMan.SmtpPassword = password;
					break;
				case ("NONE"):
					break;
				case (""):
					break;
				default:
					throw new Exception("Неизвестный тип авторизации");
			}
		}

		/// <summary>
		/// Отправка сообщения.
		/// </summary>
		/// <param name="eml">Сообщение.</param>
		/// <param name="sendEncrypted">Зашифровать.</param>
		/// <param name="sendSigned">Подписать.</param>
		public void SendEmail(string eml, bool sendEncrypted, bool sendSigned)
		{
			Chilkat.Email email = new Chilkat.Email();
			email.SendEncrypted = sendEncrypted;
			email.SendSigned = sendSigned;

			if (!email.LoadEml(eml))
				throw new Exception("Не удалось загрузить сообщение.");

			// A fresh mail object is built and disposed for every call, so no connection or state
			// is shared between calls.
			using (Chilkat.MailMan mailMan = GetMailman())
			{
				if (!mailMan.SendEmail(email))
					throw new Exception(mailMan.LastErrorText);
			}
		}

		/// <summary>
		/// Отправка сообщения.
		/// </summary>
		/// <param name="email">Сообщение.</param>
		public void SendEmail(Chilkat.Email email)
		{
			using (Chilkat.MailMan mailMan = GetMailman())
			{
				if (!mailMan.SendEmail(email))
					throw new Exception(mailMan.LastErrorText);
			}
		}

		/// <summary>
		/// Получить последнее сообщение.
		/// </summary>
		/// <param name="emailStorageDir">Папка для временного сохранения сообщения.</param>
		/// <param name="emailSourcePath">Путь к сообщению.</param>
		public void GetEmail(string emailStorageDir, out string emailSourcePath)
		{
			emailSourcePath = null;

			if (string.IsNullOrEmpty(emailStorageDir) || !Directory.Exists(emailStorageDir))
				throw new Exception("Не указана или не существует папка для сохранения сообщений.");

			using (Chilkat.MailMan mailMan = GetMailman())
			{
				// Only the first message in the returned bundle is used; an empty mailbox returns
				// without setting the path.
				Chilkat.EmailBundle msgs = mailMan.GetHeaders(0, 0, 0);
				if (msgs == null)
					throw new Exception(mailMan.LastErrorText);
				if (msgs.MessageCount > 0)
				{
					Chilkat.Email tempEmail = msgs.GetEmail(0);
					if (tempEmail == null)
						throw new Exception(mailMan.LastErrorText);

					Chilkat.Email email = mailMan.GetFullEmail(tempEmail);
					if (email == null)
						throw new Exception(mailMan.LastErrorText);

					try
					{
						// Each message gets its own folder named by a new GUID, so the fixed file
						// name never collides.
						string tempFolder = Path.Combine(emailStorageDir, Guid.NewGuid().ToString());
						string emailPath = Path.Combine(tempFolder, "Email.eml");
						Directory.CreateDirectory(tempFolder);

						bool receivedSigned = email.ReceivedSigned;
						bool signaturesValid = email.SignaturesValid;
						bool receivedEncrypted = email.ReceivedEncrypted;
						bool decrypted = email.Decrypted;

						if (!email.SaveEml(emailPath))
							throw new Exception(email.LastErrorText);

						emailSourcePath = emailPath;
						// The path is published before the decryption and signature checks, so a
						// caller catching those exceptions still gets the saved file, and the
						// finally block still deletes the message from the server.
						if (receivedEncrypted && !decrypted)
							throw new Exception("Не удалось расшифровать сообщение: " + mailMan.LastErrorText);
						if (receivedSigned && !signaturesValid)
							throw new Exception("Не удалось выполнить проверку цифровой подписи: " + mailMan.LastErrorText);
					}
					catch (Exception)
					{
						throw;
					}
					finally
					{
						// The message is removed from the server only once it has been saved
						// locally; a failed fetch or save leaves it in the mailbox.
						if (emailSourcePath != null)
							mailMan.DeleteByUidl(email.Uidl);
					}
				}
			}
		}
	}
}
