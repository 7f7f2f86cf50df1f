using Newtonsoft.Json;

namespace PasswordSafe
{

	/// <summary>
	/// Serialized as the auth request body. Password is expected to be base64-encoded already.
	/// </summary>
	public class UserLogin
	{
		// Construtor da classe
		public UserLogin(string username, string pass)
		{
			Username = username;
			Password = pass;
		}

		// Propriedade para o nome de usuário
		[JsonProperty("username")] public string Username { get; set; }

		// Propriedade para a senha
		[JsonProperty("password")] public string Password { get; set; }

	}
}
