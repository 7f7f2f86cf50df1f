/*
 * Sends one HTTP call, configured through settable properties, either as a SOAP-style request
 * built directly on HttpWebRequest or as a REST request handed to a HttpRequestCompatibility
 * helper. Callers set Url, Method, headers, body data and authentication, then call Run, or Soap
 * or Rest directly; each returns the same instance so calls can be chained. Outcomes land in
 * StatusCode, Result and, for REST, ResponseRequest. Request failures go to the inherited Error
 * method as a ResponseDto carrying a code and message. Response then hands back the stored
 * response DTO.
 */
using HttpBackwardCompatibility.Dtos;
using HttpBackwardCompatibility.Enums;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using RPA.Core;

namespace HttpBackwardCompatibility
{
    public class WebHttpRequestCompatibility: Component, IComponent<WebHttpRequestCompatibility>
    {
        /// <summary>
        /// Created once per instance, so values Rest assigns to it stay set for later calls on the
        /// same instance.
        /// </summary>
        private readonly HttpRequestCompatibility _httpRequest;
        /// <summary>
        /// Holds either deserialized JSON or the raw response text, depending on which path
        /// produced it.
        /// </summary>
        private dynamic? _result;
        private IRestResponse? _responseRequest;
        /// <summary>
        /// For Soap with RAW it is XML text; for Soap with any other body type it is a file path
        /// whose bytes are sent; Rest passes it through unchanged.
        /// </summary>
        private dynamic? _data;
        private WebServiceEnum _webServiceType;
        private string? _url;
        private List<(string key, string value)>? _listHeader;
        private Method _method;
        private EnumTypeRequestBody _typeRequestBody = EnumTypeRequestBody.RAW;
        private TypeAuthentication _typeAuthentication;
        private string? _userName;
        private string? _password;
        private string? _pathCertificate;
        private string? _passwordCertificate;
        /// <summary>
        /// Only used by the Rest path, where it is forwarded to the helper.
        /// </summary>
        private string? _varFile;
        /// <summary>
        /// Left untouched when no HTTP response arrives, so it can still hold a value from an
        /// earlier call.
        /// </summary>
        private int _statusCode;

        public object? Result { get => _result; set => _result = value; }
        public IRestResponse? ResponseRequest
        {
            get => _responseRequest;
            set => _responseRequest = value;
        }
        public object? Data { get => _data; set => _data = value; }
        public WebServiceEnum WebServiceType
        {
            get => _webServiceType;
            set => _webServiceType = value;
        }
        public string? Url { get => _url; set => _url = value; }
        public List<(string key, string value)>? ListHeader
        {
            get => _listHeader;
            set => _listHeader = value;
        }
        public Method Method { get => _method; set => _method = value; }
        public EnumTypeRequestBody TypeRequestBody
        {
            get => _typeRequestBody;
            set => _typeRequestBody = value;
        }
        public TypeAuthentication TypeAuthentication
        {
            get => _typeAuthentication;
            set => _typeAuthentication = value;
        }
        public string? UserName
        {
            get => _userName;
            set => _userName = value;
        }
        public string? Password
        {
            get => _password;
            set => _password = value;
        }
        public string? PathCertificate
        {
            get => _pathCertificate;
            set => _pathCertificate = value;
        }
        public string? PasswordCertificate
        {
            get => _passwordCertificate;
            set => _passwordCertificate = value;
        }
        public string? VarFile
        {
            get => _varFile;
            set => _varFile = value;
        }

        public WebHttpRequestCompatibility()
        {
            _httpRequest = new HttpRequestCompatibility();
        }

        public int StatusCode
        {
            get => _statusCode;
            set => _statusCode = value;
        }

        public WebHttpRequestCompatibility Run()
        {
            // Any other enum value sends nothing and returns the instance unchanged.
            switch (_webServiceType)
            {
                case WebServiceEnum.Rest:
                    this.Rest();
                    break;
                case WebServiceEnum.Soap:
                    this.Soap();
                    break;
            }

            return this;
        }

        public WebHttpRequestCompatibility Soap()
        {
            // This sits outside the try block, so a null or malformed URL throws to the caller
            // rather than going through Error.
            var request = (HttpWebRequest)WebRequest.Create(_url!);
            // The enum member name becomes the HTTP verb, e.g. Method.POST gives "POST".
            request.Method = _method.ToString();

            WebResponse response = null;

            // The header is added only when both credentials are non-blank; e.g. "user:pw" is
            // encoded as ISO-8859-1 bytes and then as Base64 after "Basic ".
            if (TypeAuthentication == TypeAuthentication.BASIC && !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
            {
                var authInfo = UserName + ":" + Password;
                authInfo = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(authInfo));
                request.Headers.Add("Authorization", "Basic " + authInfo);
            }
            if (TypeAuthentication == TypeAuthentication.CERTIFICATE && !string.IsNullOrWhiteSpace(PathCertificate) && !string.IsNullOrWhiteSpace(PasswordCertificate))
            {
                // These ServicePointManager settings are process-wide and affect every later
                // request in the process, not just this one.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.DefaultConnectionLimit = 9999;
                // The certificate is loaded from the file with its password outside the try block,
                // so a bad path or password throws to the caller.
                X509Certificate2 cert = new X509Certificate2(PathCertificate, PasswordCertificate);

                request.ClientCertificates = new X509CertificateCollection { cert };
            }

            if(ListHeader is not null)
            {
                foreach (var header in ListHeader)
                {
                    var key = header.key;
                    var value = header.value;
                    // Matching ignores case. Content-Type and Accept are restricted headers on
                    // HttpWebRequest and must be set through its properties, because Headers.Add
                    // rejects them.
                    switch (key.ToLower())
                    {
                        case "contenttype":
                        case "content-type":
                            request.ContentType = value;
                            break;
                        case "accept":
                            request.Accept = value;
                            break;
                        default:
                            request.Headers.Add(key, value);
                            break;
                    }
                }
            }

            // With blank data the request is sent with no body.
            if (!string.IsNullOrWhiteSpace(_data))
            {
                // The XML is parsed and then re-saved, so malformed markup throws XmlException
                // before anything is sent.
                if (_typeRequestBody == EnumTypeRequestBody.RAW)
                {
                    var soapEnvelopeXml = new XmlDocument();
                    soapEnvelopeXml.LoadXml(_data);
                    using (var requestStream = request.GetRequestStream())
                        soapEnvelopeXml.Save(requestStream);
                }
                else
                {
                    byte[] byteArray = File.ReadAllBytes(_data);
                    request.ContentLength = byteArray.Length;
                    using (var requestStream = request.GetRequestStream())
                        requestStream.Write(byteArray, 0, byteArray.Length);
                }
            }

            try
            {
                // A non-success HTTP status surfaces here as a WebException instead of a returned
                // response.
                response = request.GetResponse();
            }
            catch (WebException wex)
            {
                // ProtocolError means the server did answer, so its status is recorded and
                // reported, e.g. "500 - Internal Server Error".
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    StatusCode = (int)((HttpWebResponse)wex.Response).StatusCode;
                    this.Error(new ResponseDto("REQ002", $"{StatusCode} - {((HttpWebResponse)wex.Response).StatusDescription}"));
                    return this;
                }
                // Transport failures such as DNS errors or timeouts report only the exception
                // message.
                this.Error(new ResponseDto("REQ002", wex.Message));
                return this;
            }
            catch (Exception ex)
            {
                this.Error(new ResponseDto("REQ002", ex.Message));
                return this;
            }

            StatusCode = (int)((HttpWebResponse)response).StatusCode;
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                Result = reader.ReadToEnd();
            return this;
        }

        public WebHttpRequestCompatibility Rest()
        {
            try
            {
                _httpRequest.ListHeader = ListHeader;
                if (TypeAuthentication == TypeAuthentication.BASIC)
                {
                    _httpRequest.UserName = UserName;
                    _httpRequest.Password = Password;
                }
                if (TypeAuthentication == TypeAuthentication.CERTIFICATE)
                {
                    _httpRequest.PathCertificate = PathCertificate;
                    // The certificate password goes into the same Password slot that basic
                    // authentication uses.
                    _httpRequest.Password = PasswordCertificate;
                }

                _responseRequest = _httpRequest.RestRequest(_url!, _data, _method, _typeRequestBody, _varFile);

                // RestSharp reports 0 when no response was received, which then falls into the
                // error branch below.
                StatusCode = (int)_responseRequest.StatusCode;

                // Only 200, 201 and 202 count as success, so 204 No Content is reported as an
                // error.
                var statusCodeSuccess = new HttpStatusCode[] { HttpStatusCode.OK, HttpStatusCode.Accepted, HttpStatusCode.Created };
                if (!statusCodeSuccess.Any(status => _responseRequest.StatusCode == status))
                {
                    Error(new ResponseDto("REQ002", $"{StatusCode} - {_responseRequest.StatusDescription} - {_responseRequest.Content}"));
                    return this;
                }

                // Cleared first so that a value from a previous run cannot survive a failed parse.
                Result = null;
                try
                {
                    // Non-JSON content such as "ok" throws, and that exception is ignored. Empty
                    // content or the literal "null" deserializes to null. In all these cases the
                    // raw text is used below.
                    Result = JsonConvert.DeserializeObject(_responseRequest.Content!)!;
                }
                catch { }

                if (Result == null)
                {
                    Result = _responseRequest.Content;
                }
            }
            catch (Exception ex)
            {
                // REQ001 marks exceptions thrown while sending or reading, as distinct from REQ002
                // for non-success responses.
                Error(new ResponseDto("REQ001", ex.Message));
            }

            return this;
        }

        public override string ToString()
        {
            // Returns an empty string when there is no result.
            return Result?.ToString() ?? "";
        }

        public WebHttpRequestCompatibility Response(out ResponseDto response)
        {
            // Falls back to a new empty ResponseDto when the inherited response field is null.
            response = this.response ?? new ResponseDto();
            return this;
        }
    }
}
