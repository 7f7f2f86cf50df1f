/*
 * Runs one HTTP call described by positional command-line arguments and prints the outcome as JSON
 * on standard output. Arguments are parsed into enums and optional strings, and trailing arguments
 * become header pairs. A WebHttpRequestCompatibility instance is then sent through either its Rest
 * or its Soap path. The ResponseDto it hands back is filled with the status code and body text
 * before printing. Failures are printed as a ResponseDto carrying an error code instead of being
 * rethrown.
 */
using HttpBackwardCompatibility;
using HttpBackwardCompatibility.Dtos;
using HttpBackwardCompatibility.Enums;
using Newtonsoft.Json;
using RestSharp;

var url = args[0];
// Enum names are matched ignoring case, so "post" for the RestSharp Method parses the same as
// "Post"; an unrecognised name makes Enum.Parse throw.
var typeAuthentication = (TypeAuthentication)Enum.Parse(typeof(TypeAuthentication), args[1], true);
var webServiceEnum = (WebServiceEnum)Enum.Parse(typeof(WebServiceEnum), args[2], true);
var method = (Method)Enum.Parse(typeof(Method), args[3], true);
var typeRequestBody = (EnumTypeRequestBody)Enum.Parse(typeof(EnumTypeRequestBody), args[4], true);
// Each sentinel such as NOT_USERNAME stands for an absent value and becomes null; the comparison
// is case-sensitive.
var username = args[5].Equals("NOT_USERNAME") ? null : args[5];
var password = args[6].Equals("NOT_PASSWORD") ? null : args[6];
var pathCertificate = args[7].Equals("NOT_PATH") ? null : args[7];
var data = args[8].Equals("NOT_DATA") ? null : args[8];


var isRest = webServiceEnum == WebServiceEnum.Rest;
var headers = new List<(string Key, string Value)>();

// Arguments from index 9 on are read as key/value pairs; with an odd count the last key has no
// value, args[i + 1] goes out of range, and the catch prints RPA007 and stops before any request
// is made.
for (int i = 9; i < args.Length; i += 2)
{
    try
    {
        headers.Add((args[i], args[i + 1]));
    }
    catch
    {
        Console.WriteLine(JsonConvert
            .SerializeObject(new ResponseDto("RPA007",
                "Erro ao adicionar cabeçalho", null)));
        return;
    }
}

try
{
    // The single password argument feeds both Password and PasswordCertificate.
    var httpCore = new WebHttpRequestCompatibility
    {
        Url = url,
        TypeAuthentication = typeAuthentication,
        WebServiceType = webServiceEnum,
        Method = method,
        TypeRequestBody = typeRequestBody,
        UserName = username,
        Password = password,
        PasswordCertificate = password,
        PathCertificate = pathCertificate,
        ListHeader = headers,
        Data = data
    };

    if (isRest)
    {
        var restObj = httpCore.Rest();
        // Response supplies a ResponseDto through its out parameter, whose status and result are
        // then overwritten from the call outcome; a null Result is printed as an empty string.
        restObj.Response(out var response);
        response.statusCode = Convert.ToInt32(restObj.StatusCode);
        response.result = restObj.Result ?? "";
        Console.WriteLine(JsonConvert
            .SerializeObject(response));
    }
    else
    {
        var soapObj = httpCore.Soap();
        soapObj.Response(out var response);
        response.statusCode = Convert.ToInt32(soapObj.StatusCode);
        response.result = soapObj.Result ?? "";
        Console.WriteLine(JsonConvert
            .SerializeObject(response));
    }
}
catch (Exception e)
{
    // Any exception thrown while building or sending the request is reported as RPA002 with the
    // exception message appended.
    Console.WriteLine(JsonConvert
        .SerializeObject(new ResponseDto("RPA002",
            "Erro ao executar requisição: " + e.Message, null)));
}
