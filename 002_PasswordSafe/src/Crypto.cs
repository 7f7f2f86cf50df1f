/*
 * Turns a password argument into plain text. Values starting with "cof." name a vault group and
 * code. These are looked up through the HTTP helpers, and the stored ciphertext is decrypted with
 * AES. Any other value is returned unchanged. DoDecryptAES first checks that the group name is
 * unique, then fetches the key record, then builds a cipher from the record's company key. Every
 * failure prints a JSON ResponseDto to the console and returns the input text, so only the printed
 * output tells a failure apart from a non-vault value.
 */
using Newtonsoft.Json;
using PasswordSafe.Model;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace PasswordSafe
{
	public class Crypto
	{


		public static string DoDecryptAES(string urlBase, string tokenIntegration, string encryptedText)
		{
			if (string.IsNullOrWhiteSpace(encryptedText))
			{
				// Se a senha está vazia, retorna a senha sem descriptografar
				return encryptedText;
			}
			else if (encryptedText.StartsWith("cof."))
			{
				// Operacao Nova: Quando o usuario utilizar algum recurso de kv protegido.
				string[] splitChave = encryptedText.Replace("cof.", "").Split('.');
				// Replace strips the prefix and Split breaks on dots. For "cof.A.B" this gives
				// group A and code B, and any further segments are ignored.
				string cofGroup = splitChave[0];
				string cofCode = splitChave[1];

				// Result blocks the calling thread until the HTTP call completes.
				ApiRequestResult uniqueVaultNameValidationResult = OrquestradorApi.GetUniqueVaultNameValidation(urlBase, tokenIntegration, cofGroup).Result;

				if (uniqueVaultNameValidationResult.StatusCode != HttpStatusCode.OK)
				{
					Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Chamada ao cofre não retornou status OK", (int)uniqueVaultNameValidationResult.StatusCode, uniqueVaultNameValidationResult.Content)));
					return encryptedText;
				}

				// The body is parsed only after an OK status, so the duplicate check below runs on
				// a real validation response.
				var uniqueVaultNameValidationResultObject = JsonConvert.DeserializeObject<UniqueVaultNameValidationDTO>(uniqueVaultNameValidationResult.Content);

				// se o nome do cofre é duplicado
				if (uniqueVaultNameValidationResultObject.IsVaultNameDuplicated())
				{
					Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Erro ao buscar cofre de senhas! Cofre corrompido, necessário alterar o seu nome", 403)));
					return encryptedText;
				}

				// Runs only once the group name is known to be unique. The same token authorizes
				// this request.
				ApiRequestResult companyKeyManagerDTOResult = OrquestradorApi.GetPasswordRequest(urlBase, cofGroup, cofCode, tokenIntegration).Result;

				if (companyKeyManagerDTOResult.StatusCode == HttpStatusCode.OK)
				{
					try
					{
						CompanyKeyManagerDTO companyKeyManagerDTO = JsonConvert.DeserializeObject<CompanyKeyManagerDTO>(companyKeyManagerDTOResult.Content);
						// Decodificar a senha base64
						byte[] encryptedData = Convert.FromBase64String(companyKeyManagerDTO.KeyManager);

						// KeyManager holds the base64 ciphertext and CompanyKeyManager supplies
						// the key text. The decrypted bytes are read as UTF-8.
						return Encoding.UTF8.GetString(Decrypt(encryptedData, GetRijndaelManaged(companyKeyManagerDTO.CompanyKeyManager)));
					}
					catch (Exception ex)
					{
						// After logging, control falls through to the final return below, so the
						// encrypted input is handed back.
						Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Erro ao descriptografar a senha do cofre", 500, ex.Message)));
					}

				}
				else
				{
					Console.WriteLine(JsonConvert.SerializeObject(new ResponseDto("Chamada ao cofre não retornou status OK", (int)companyKeyManagerDTOResult.StatusCode, companyKeyManagerDTOResult.Content)));
					return encryptedText;
				}
				return encryptedText;
			}

			// Operacao antiga: somente retorna a senha
			return encryptedText;
		}
		/// <summary>
		/// The key is the UTF-8 bytes of secretKey fitted into 16 bytes. "abc" gives 3 bytes
		/// followed by 13 zero bytes, and a 20-byte secret keeps only its first 16. The same array
		/// serves as the IV.
		/// </summary>
		static RijndaelManaged GetRijndaelManaged(string secretKey)
		{
			var key = new byte[16];
			var secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
			Array.Copy(secretKeyBytes, key, Math.Min(key.Length, secretKeyBytes.Length));
			return new RijndaelManaged
			{
				Mode = CipherMode.CBC,
				Padding = PaddingMode.PKCS7,
				KeySize = 128,
				BlockSize = 128,
				Key = key,
				IV = key
			};
		}

		static byte[] Decrypt(byte[] encryptedData, RijndaelManaged rijndaelManaged)
		{

			var decryptor = rijndaelManaged.CreateDecryptor();
			// TransformFinalBlock processes the whole buffer in one call and removes the PKCS7
			// padding from the result.
			return decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);

		}

	}





}
