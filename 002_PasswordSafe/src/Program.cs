using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PasswordSafe.Model;

namespace PasswordSafe
{
	class Program
	{
		/// <summary>
		/// Runs only with exactly four arguments: user, encrypted password, base URL and token.
		/// Every outcome is one JSON line on stdout.
		/// </summary>
		static async Task Main(string[] args)
		{
			if (args.Length > 0 && args.Length == 4)
			{
				string user = args[0];
				string encryptedPassword = args[1];
				string newurlBase = args[2];
				string tokenIntegrationEncrypted = args[3];


				// The decrypted password is sent base64-encoded. The token argument is passed
				// as-is to the vault calls.
				UserLogin loginUser = new UserLogin(user, pass: Convert.ToBase64String(Encoding.UTF8.GetBytes(Crypto.DoDecryptAES(newurlBase, tokenIntegrationEncrypted, encryptedPassword))));


				// Base64 of an empty string is empty, so this check catches an empty decrypted
				// password.
				if (!string.IsNullOrEmpty(loginUser.Password))
				{

					string tokenIntegration = await OrquestradorApi.Autentication(newurlBase, loginUser);
					if (!string.IsNullOrEmpty(tokenIntegration))
					{
						Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Token retornado com sucesso", 200, tokenIntegration)));
					}
					else
					{
						Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Erro ao autenticar", 401, "")));

					}

				}
				else
				{
					Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Senha está vaiza", 400, "")));
					return;
				}

			}
		}
	}

}
