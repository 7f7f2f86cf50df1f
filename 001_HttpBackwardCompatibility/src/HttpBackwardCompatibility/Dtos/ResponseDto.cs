/*
 * Holds a response's code, message and payload. The default code is RPA001, and the name-based
 * constructors take the code from the second underscore-separated part of the name.
 */
namespace HttpBackwardCompatibility.Dtos {
  public class ResponseDto {
    public string code { get; set; }
    public string message { get; set; }
    public dynamic data { get; set; }
    public dynamic result { get; set; } = "";
    public int? statusCode { get; set; } = 0;

    public ResponseDto(dynamic sendData = null) {
      this.code = "RPA001";
      this.message = "";
      this.data = sendData;
    }

    public ResponseDto(string sendCode, string sendMessage, dynamic sendData = null) {
      this.code = sendCode;
      this.message = sendMessage;
      this.data = sendData;
    }

    /// <summary>
    /// The name needs at least one underscore, or indexing [1] throws. For example, "ERR_404_X"
    /// gives code "404" and message "ERR.404.X".
    /// </summary>
    public ResponseDto(string resourceCode) {
      code = resourceCode.Split('_')[1];
      message = resourceCode.Replace("_", ".");
    }

    public ResponseDto ConcatMessage(string msg) {
      message += " " + msg;
      return this;
    }

    public ResponseDto(string name, params object[] paramsFormat) {
      this.code = name.Split('_')[1];
      this.message = "";
    }

    /// <summary>
    /// With the default constructor this gives "RPA001-", because the message starts empty.
    /// </summary>
    public override string ToString() => code + "-" + message;
  }
}
