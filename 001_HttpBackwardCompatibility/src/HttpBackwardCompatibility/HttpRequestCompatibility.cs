/*
 * Sends HTTP requests in two ways. Get and Post build an HttpWebRequest from Base, Host,
 * UserAgent, ContentType and Headers. They share one cookie container across calls and return the
 * status name, passing the body or exception message through an out value. RestRequest instead
 * builds a new RestSharp client on each call, with optional basic authentication, a client
 * certificate and ListHeader headers, and picks the body from the content-type header and the body
 * kind. Certificates loaded by ImportCert are only attached in Get and Post. Each
 * certificate-bearing Get or Post, and each RestRequest, adds another handler to the process-wide
 * ServicePointManager callback.
 */
using HttpBackwardCompatibility.Dtos;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace HttpBackwardCompatibility {
  public class HttpRequestCompatibility {

    /// <summary>
    /// Cookies from each Get or Post response are added here, so later requests from the same
    /// instance send them back.
    /// </summary>
    public CookieContainer cookies = new CookieContainer();

    public RestClient Client { get; set; }
    public RestRequest RequestRest { get; set; }
    /// <summary>
    /// Only RestRequest reads ListHeader, while Get and Post read Headers instead.
    /// </summary>
    public List<(string key, string value)> ListHeader;

    public string Base { get; set; }
    public WebHeaderCollection Headers { get; set; }
    public string ContentType { get; set; }
    public string UserAgent { get; set; }
    public string Host { get; set; }

    public X509Certificate2Collection Certificate { get; set; }

    public HttpWebRequest Request { get; set; }

    public string UserName { get; set; }
    public string Password { get; set; }
    public string PathCertificate { get; set; }

    public HttpRequestCompatibility() {
      ContentType = "application/json";
      Headers = new WebHeaderCollection();
    }

    /// <summary>
    /// If a file exists at dirOrBase64, the value is read as a path; otherwise it is decoded as
    /// base64. Errors such as bad base64 or a wrong password are printed to the console and
    /// swallowed.
    /// </summary>
    public void ImportCert(string dirOrBase64, string pass) {
      if(Certificate == null) Certificate = new X509Certificate2Collection();
      if(File.Exists(dirOrBase64)) {
        try {
          Certificate.Import(dirOrBase64, pass, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        } catch(Exception e) {
          Console.WriteLine(e.Message);
        }
      } else {
        try {
          var rawData = Convert.FromBase64String(dirOrBase64);
          Certificate.Import(rawData, pass, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        } catch(Exception e) {
          Console.WriteLine(e.Message);
        }
      }
    }

    /// <summary>
    /// Unlike the string overload, import errors here reach the caller.
    /// </summary>
    public void ImportCert(byte[] data, string pass) {
      if(Certificate == null) Certificate = new X509Certificate2Collection();
      Certificate.Import(data, pass, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
    }

    /// <summary>
    /// Returns the status name, such as "OK", with the body in result. On any exception it returns
    /// null with the message in result, and that includes non-success statuses, since GetResponse
    /// throws WebException for them.
    /// </summary>
    public string Get(string url, out string result) {
      url = Base != null ? Base + url : url;
      Request = (HttpWebRequest)WebRequest.Create(url);
      Request.KeepAlive = true;
      Request.CookieContainer = cookies;
      if(Host != null) {
        Request.Host = Host;
      }
      // This is assigned even when UserAgent is null, whereas Post skips a null UserAgent.
      Request.UserAgent = UserAgent;
      Request.ContentType = ContentType;
      if(Headers != null) {
        // Copies each header onto the request, keeping the content type and user agent set above
        // unless a header of the same name replaces them.
        foreach(string key in Headers) Request.Headers[key] = Headers[key];
      }

      try {
        if(Certificate != null) {
          // The server certificate is accepted only when it has no SSL policy errors.
          Request.ClientCertificates = Certificate;
          ServicePointManager.ServerCertificateValidationCallback += CustomValidation;
        }
        using(HttpWebResponse response = (HttpWebResponse)Request.GetResponse()) {
          using(StreamReader stream = new StreamReader(response.GetResponseStream())) {
            // Cookies are merged before the body is read, so they are kept even if reading fails.
            cookies.Add(response.Cookies);
            result = stream.ReadToEnd();
            return response.StatusCode.ToString();
          }
        }
      } catch(Exception exception) {
        result = exception.Message;
        return null;
      }
    }

    private static bool CustomValidation(
        object sender,
        X509Certificate cert,
        X509Chain chain,
        System.Net.Security.SslPolicyErrors error) => error == System.Net.Security.SslPolicyErrors.None;

    /// <summary>
    /// Data is written as text through the StreamWriter.Write overload that matches its runtime
    /// type, so an object is not serialised to JSON. Pass a ready JSON string instead.
    /// </summary>
    public string Post(string url, dynamic data, out string result) {

      #region Setting
      url = Base != null ? Base + url : url;
      Request = (HttpWebRequest)WebRequest.Create(url);
      Request.Method = "POST";
      Request.KeepAlive = true;
      Request.ContentType = ContentType;
      Request.CookieContainer = cookies;

      if(Host != null) {
        Request.Host = Host;
      }
      if(UserAgent != null) {
        Request.UserAgent = UserAgent;
      }
      if(Headers != null) {
        foreach(string key in Headers) Request.Headers[key] = Headers[key];
      }

      // The body is written outside the try, so a failure opening the request stream, such as a
      // refused connection, throws out of Post instead of returning null.
      using(var streamWriter = new StreamWriter(Request.GetRequestStream())) {
        streamWriter.Write(data);
      }
      #endregion

      try {
        if(Certificate != null) {
          Request.ClientCertificates = Certificate;
          ServicePointManager.ServerCertificateValidationCallback += CustomValidation;
        }

        using(HttpWebResponse response = (HttpWebResponse)Request.GetResponse()) {
          using(StreamReader stream = new StreamReader(response.GetResponseStream())) {
            cookies.Add(response.Cookies);
            result = stream.ReadToEnd();
            return response.StatusCode.ToString();
          }
        }
      } catch(Exception exception) {
        result = exception.Message;
        return null;
      }
    }

    /// <summary>
    /// The url is used exactly as given, and a new client replaces Client on every call.
    /// </summary>
    public IRestResponse RestRequest(string url, dynamic data, Method method, Enums.EnumTypeRequestBody requestBody, string varFile = null) {

      #region Setting
      Client = new RestClient(url);
      Client.RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
      // This adds another handler to the process-wide callback on every call, which also affects
      // later Get and Post requests.
      ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;

      if(!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password)) {
        Client.Authenticator = new HttpBasicAuthenticator(UserName, Password);
      }

      // The certificate file is opened with the same Password used for basic authentication. The
      // ServicePointManager settings changed here apply to every later request in the process.
      if(!string.IsNullOrWhiteSpace(PathCertificate) && !string.IsNullOrWhiteSpace(Password)) {
        ServicePointManager.Expect100Continue = true;
        ServicePointManager.DefaultConnectionLimit = 9999;
        ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
        var x509Cert = new X509Certificate2(PathCertificate, Password);
        Client.ClientCertificates = new X509CertificateCollection() { x509Cert };
      }

      RequestRest = new RestRequest(method);
      // The body logic runs inside the header loop, so which branch adds the body depends on the
      // header order and names.
      if(ListHeader != null && ListHeader.Count > 0) {
        for(int i = 0; i < ListHeader.Count; i++) {
          RequestRest.AddHeader(ListHeader[i].key, ListHeader[i].value);

          // A body is only attached for POST and PUT: the content-type header's raw or file body,
          // else the JSON body, once.
          if(RequestRest.Method == Method.POST || RequestRest.Method == Method.PUT) {
            if(ListHeader[i].key.ToLower() == "content-type") {


              // For FILE, data must be a file path. With varFile, it is sent as a multipart field
              // of that name carrying the file's name. Without varFile, the raw bytes are the
              // body, with the header value as their content type.
              if(requestBody == Enums.EnumTypeRequestBody.FILE) {

                if(varFile != null) {
                  FileInfo fileInfo = new FileInfo(data);
                  RequestRest.AddFileBytes(varFile, File.ReadAllBytes(data), fileInfo.Name);
                }else {
                  RequestRest.AddParameter(ListHeader[i].value, File.ReadAllBytes(data), ParameterType.RequestBody);
                }

              } else {
                // For RAW, data is sent unchanged, with the content-type header's value as its
                // type.
                RequestRest.AddParameter(ListHeader[i].value, data, ParameterType.RequestBody);
              }
            }else {
              // For example, with headers Accept and X-Id and no content-type, the JSON body is
              // added at Accept. At X-Id a body already exists, so nothing more is added.
              if(data != null && !ListHeader.Exists(h => h.key.ToLower() == "content-type") && !RequestRest.Parameters.Exists(p => p.Type == ParameterType.RequestBody)) {
                RequestRest.AddJsonBody(data);
              }
            }

          }
        }
      } else {
        // With no headers, data becomes a JSON body for any method, GET included, unlike the
        // header path, which only adds a body for POST and PUT.
        if(data != null) {
          RequestRest.AddJsonBody(data);
        }
      }

      #endregion

      // Execute returns the response object rather than throwing on HTTP error statuses.
      return Client.Execute(RequestRest);
    }
  }
}
