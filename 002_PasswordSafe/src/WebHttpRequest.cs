/*
 * Sends one GET request: the caller sets Url and Method and fills Headers, then SendAsync copies
 * those headers onto a new HttpClient.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace PasswordSafe
{
	public class WebHttpRequest
	{
		public string Url { get; set; }
		/// <summary>
		/// The collection comes from a throwaway HttpRequestMessage because HttpRequestHeaders has
		/// no public constructor.
		/// </summary>
		public HttpRequestHeaders Headers { get; } = new HttpRequestMessage().Headers;
		public HttpMethod Method { get; set; }

		public async Task<HttpResponseMessage> SendAsync()
		{
			using (var client = new HttpClient())
			{
				client.BaseAddress = new Uri(Url);

				// Copiar os cabeçalhos do WebHttpRequest para o HttpClient
				foreach (var header in Headers)
				{
					client.DefaultRequestHeaders.Add(header.Key, header.Value);
				}

				// Dependendo do método, faz a requisição apropriada
				if (Method == HttpMethod.Get)
				{
					return await client.GetAsync(Url);
				}
				else
				{
					// Any other Method, including null, ends here.
					throw new NotSupportedException("Only GET method is supported in this example.");
				}
			}
		}
	}
}
