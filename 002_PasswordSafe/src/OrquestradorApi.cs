/*
 * Makes HTTP calls to the service at urlBase, each on its own HttpClient that is disposed when the
 * method ends. Autentication posts the user as JSON and yields the access token, or an empty
 * string on a non-success status. The two GET calls send a "Company" authorization header carrying
 * the integration token. They wrap the status and body in ApiRequestResult without checking the
 * status, which leaves that check to Crypto.
 */
using Newtonsoft.Json;
using PasswordSafe.Model;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace PasswordSafe
{
	/// <summary>
	/// Content holds the body read before the client was disposed, so callers read Content rather
	/// than Response.
	/// </summary>
	public class ApiRequestResult
	{
		public HttpRequestMessage Request { get; set; }
		public HttpResponseMessage Response { get; set; }
		public System.Net.HttpStatusCode StatusCode { get; set; }
		public string Content { get; set; }
	}
	public static class OrquestradorApi
	{


		public static async Task<string> Autentication(string urlBase, UserLogin user)
		{
	
			string json = JsonConvert.SerializeObject(user);
			using (var client = new HttpClient())
			{

				var request = new HttpRequestMessage
				{
					Method = HttpMethod.Post,
					RequestUri = new Uri(urlBase + "/user/v2/auth"),
					Content = new StringContent(json, Encoding.UTF8, "application/json")
				};

				var response = await client.SendAsync(request);
				var responseData = await response.Content.ReadAsStringAsync();
				if (response.IsSuccessStatusCode)
				{
					var tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(responseData);
					return tokenResponse.AccessToken;
				}
				// An empty string signals failure; Program checks for it with IsNullOrEmpty.
				return "";


			}
		}


		public static async Task<ApiRequestResult> GetPasswordRequest(string urlBase, string cofGroup, string cofCode, string tokenIntegration)
		{
			using (var client = new HttpClient())
			{
				HttpRequestMessage request = new HttpRequestMessage
				{
					RequestUri = new Uri(urlBase + "/company-key-manager/group/" + cofGroup + "/code/" + cofCode),
					Method = HttpMethod.Get
				};

				// The header goes on this request only. The validation call below sets it on the
				// client instead, which has the same effect because each client sends a single
				// request.
				request.Headers.Add("Authorization", "Company " + tokenIntegration);
				HttpResponseMessage response = await client.SendAsync(request);

				string responseContent = await response.Content.ReadAsStringAsync();
				return new ApiRequestResult { Request = request, Response = response, StatusCode = response.StatusCode, Content = responseContent };
			}
		}
		public static async Task<ApiRequestResult> GetUniqueVaultNameValidation(string urlBase, string tokenIntegration, string cofGroup)
		{
			using (var client = new HttpClient())
			{
				client.DefaultRequestHeaders.Add("Authorization", "Company " + tokenIntegration);
				HttpRequestMessage request = new HttpRequestMessage
				{
					RequestUri = new Uri(urlBase + "/company-key-manager/unique-vault-validation/group/" + cofGroup),
					Method = HttpMethod.Get
				};

				// The request goes to the unique-vault-validation path for the group only, with no
				// code segment.
				HttpResponseMessage response = await client.SendAsync(request);
				string responseContent = await response.Content.ReadAsStringAsync();

				return new ApiRequestResult { Request = request, Response = response, StatusCode = response.StatusCode, Content = responseContent };
			}

		}
	}
}
