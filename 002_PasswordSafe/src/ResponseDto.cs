/*
 * Carries a message, a status code and an optional token back to a caller.
 */
namespace PasswordSafe
{
	public class ResponseDto
	{
		public string Message { get; set; }
		public int StatusCode { get; set; }
		public string Token { get; set; }

		public ResponseDto(string message, int statusCode, string token)
		{
			this.Message = message;
			this.StatusCode = statusCode;
			this.Token = token;
		}

		/// <summary>
		/// Token stays null here.
		/// </summary>
		public ResponseDto(string message, int statusCode)
		{
			this.Message = message;
			this.StatusCode = statusCode;
		}
	}


}
