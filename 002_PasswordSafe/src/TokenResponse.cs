/*
 * Binds the snake_case fields of an access-token response, including the refresh token, onto
 * properties.
 */
using Newtonsoft.Json;

namespace PasswordSafe
{
	public class TokenResponse
	{
		[JsonProperty("access_token")] public string AccessToken { get; set; }

		[JsonProperty("token_type")] public string TokenType { get; set; }

		[JsonProperty("expires_in")] public int ExpiresIn { get; set; }

		[JsonProperty("refresh_token")] public string RefreshToken { get; set; }
	}
}
