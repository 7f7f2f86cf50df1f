/*
 * Command-line entry point that exchanges a user and password for an access token and prints the
 * result as JSON. It acts only when exactly four arguments are given; any other count ends
 * silently.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PasswordSafe.Model;

namespace PasswordSafe
{
	class Program
	{
		static async Task Main(string[] args)
		{
			if (args.Length == 4)
			{
				string user = args[0];
				string encryptedPassword = args[1];
				string urlBase = args[2];
				string tokenIntegration = args[3];


				// The resolved password is base64-encoded before login. An empty result encodes to
				// an empty string, which the check below catches.
				UserLogin loginUser = new UserLogin(user, pass: Convert.ToBase64String(Encoding.UTF8.GetBytes(Crypto.DoDecryptAES(urlBase, tokenIntegration, encryptedPassword))));


				if (!string.IsNullOrEmpty(loginUser.Password))
				{

					// Reached only with a non-empty password. An empty token returned here means
					// authentication failed.
					string accessToken = await OrquestradorApi.Autentication(urlBase, loginUser);
					if (!string.IsNullOrEmpty(accessToken))
					{
						Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Token retornado com sucesso", 200, accessToken)));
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
