/*
 * Sends requests to a fixed set of server endpoints for logins, sensor authorization,
 * registration, trial uploads, listings and results, and downloads files by URL. Each endpoint
 * method reads this machine's MAC address, builds a dictionary payload and serializes it with
 * JsonSerialize(false). It then encrypts that JSON with a fresh AESEncryption, wraps the AES key
 * with the shared rsa, serializes the envelope with JsonSerialize(true) and posts it through the
 * shared httpClient, as the body or, for uploads, as one form part. The reply envelope is parsed
 * with JsonDeserialize, its Message is decrypted by the same AES instance, and the plaintext
 * becomes the method's typed result. The static httpClient, rsa and settings are shared by all
 * calls, and JsonSerialize rewrites settings each time, so a resolver choice holds only for the
 * serialization made right after it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Each endpoint method follows one pattern: a fresh AES session key, wrapped with RSA, encrypts
/// the JSON body, and the reply is decrypted with the same AES instance. Every failure becomes a
/// message with Success = 0 instead of an exception.
/// </summary>
public static class HttpTool
{
    /// <summary>
    /// Static field initializers run in textual order, so DOMAIN must stay above the URL fields. If
    /// it were declared after them, each URL would be built while DOMAIN is still null, and string
    /// concatenation treats null as empty, giving bare paths such as
    /// "/BikeFitting/API/Login_Enterprise.php".
    /// </summary>
    public static readonly string DOMAIN = "https://api.pelneza.example";
    /// <summary>
    /// Every endpoint URL is DOMAIN plus a fixed path, so changing the host means editing DOMAIN
    /// alone. Being readonly, none of these can be changed at run time.
    /// </summary>
    public static readonly string URL_LOGIN_ENTERPRISE = DOMAIN + "/BikeFitting/API/Login_Enterprise.php";
    public static readonly string URL_SENSORAUTHORIZE = DOMAIN + "/BikeFitting/API/SensorAuthorize.php";
    public static readonly string URL_LOGIN_SUBJECT = DOMAIN + "/BikeFitting/API/Login_Subject.php";
    public static readonly string URL_REGISTER = DOMAIN + "/BikeFitting/API/UserRegister.php";
    public static readonly string URL_UPLOADDATA = DOMAIN + "/BikeFitting/API/UploadData.php";
    public static readonly string URL_SUBJECT_LIST = DOMAIN + "/BikeFitting/API/SubjectList.php";
    public static readonly string URL_HISTORY_LIST = DOMAIN + "/BikeFitting/API/HistoryDataList.php";
    /// <summary>
    /// Used by GetDownloadUrl, which sends a FileExtension with each request.
    /// </summary>
    public static readonly string URL_GET_PDF_DOWNLOAD_URL = DOMAIN + "/BikeFitting/API/GetDownloadUrl.php";
    /// <summary>
    /// Used by SingleSessionResult.
    /// </summary>
    public static readonly string URL_HISTORY_SINGLESESSIONRESULT = DOMAIN + "/BikeFitting/API/SingleSessionResult.php";
    /// <summary>
    /// Used by UpdateTrialName.
    /// </summary>
    public static readonly string URL_UPDATETRIALNAME = DOMAIN + "/BikeFitting/API/UpdateTrialName.php";
    /// <summary>
    /// One shared HttpClient serves every call; it is static, so all requests share its connection
    /// pool and settings.
    /// </summary>
    public static HttpClient httpClient = new HttpClient();
    /// <summary>
    /// The single RSAEncryption used by every endpoint method, which calls only its Encrypt, once
    /// per request, on that request's AES session key.
    /// </summary>
    public static RSAEncryption rsa = new RSAEncryption();
    /// <summary>
    /// Shared by every JsonSerialize call, which swaps its ContractResolver per call. Concurrent
    /// serializations therefore race on this one object.
    /// </summary>
    public static JsonSerializerSettings settings = new JsonSerializerSettings
    {
        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
    };

    /// <summary>
    /// The wire envelope: the RSA-encrypted session key, the IV and the AES ciphertext, each Base64
    /// encoded. These JsonProperty names are the field names the server reads.
    /// </summary>
    private class RequestMessage
    {
        /// <summary>
        /// Holds Base64 of rsa.Encrypt(aes.GetSessionKey()), the only form in which this code sends
        /// the AES key.
        /// </summary>
        [JsonProperty("SessionKey")] public string SessionKey { get; set; }

        /// <summary>
        /// The C# name is Iv but the wire name is "IV". Because envelopes are serialized with
        /// JsonSerialize(..., true), the attribute applies. Serializing with false would send "Iv"
        /// instead, which is not the field name declared here.
        /// </summary>
        [JsonProperty("IV")] public string Iv { get; set; }

        /// <summary>
        /// Base64 of the AES ciphertext of the inner JSON payload built from each method's
        /// dictionary.
        /// </summary>
        [JsonProperty("Message")] public string Message { get; set; }
    }

    /// <summary>
    /// The reply envelope, holding only Base64 AES ciphertext that must be decrypted with the same
    /// session key used for the request.
    /// </summary>
    private class ResponseMessage
    {
        /// <summary>
        /// If the reply JSON lacks this field it stays null, and Convert.FromBase64String(null)
        /// throws ArgumentNullException, which lands in each method's inner catch as a generic
        /// failure.
        /// </summary>
        [JsonProperty("Message")] public string Message { get; set; }
    }

    /// <summary>
    /// Sends user name, password and MAC address. It returns the server's decrypted
    /// EnterpriseLoginMessage, or a local Success = 0 message whose text tells the failure apart:
    /// "Verification Failed" for no MAC, "An Error Occurred" for a missing or unreadable reply,
    /// "Internet Error" plus the status code, or a connection error for exceptions during the
    /// request.
    /// </summary>
    public static async Task<EnterpriseLoginMessage> Login_Enterprise(string userName, string password)
    {
        // An empty MAC means no interface passed GetMacAddress's filter. The request is then never
        // sent, since every payload carries MacAddress.
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new EnterpriseLoginMessage
            {
                Success = 0,
                Message = "Verification Failed",
                EnterpriseLoginResult = null
            };

        // A new AES instance per request, so each call has its own session key and IV, and the
        // reply can only be decrypted by this call's instance.
        var aes = new AESEncryption();
        // The wrapped key is computed before the payload is built; RSA or AES setup failures here
        // are outside the try and propagate to the caller as exceptions.
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        // These dictionary keys are the field names the server reads in the decrypted payload;
        // renaming one changes the wire format.
        var loginEnterpriseDict = new Dictionary<string, object>()
        {
            {"Username", userName},
            {"Password", password},
            {"MacAddress", macAddress}
        };

        // false selects the resolver that ignores JsonProperty names for the inner payload. The
        // dictionary keys written here are the names the server receives.
        var jsonString = JsonSerialize(loginEnterpriseDict, false);
        // The ciphertext is paired with this same instance's IV in the envelope, so the session
        // key, IV and ciphertext sent together all come from one AESEncryption.
        var encryptedBytes = aes.Encrypt(jsonString);


        // The outer envelope is serialized with true so RequestMessage's JsonProperty names are
        // kept.
        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");
        // Only the network exchange and reply handling are guarded; key wrapping, encryption and
        // serialization above run unguarded.
        try
        {
            // Network failures such as HttpRequestException, or a TaskCanceledException from
            // HttpClient's timeout, are caught by the outer catch and reported as a connection
            // error.
            var response = await httpClient.PostAsync(URL_LOGIN_ENTERPRISE, content);
            // A non-success status skips decryption and reports the numeric status code to the
            // user.
            if (response.IsSuccessStatusCode)
            {
                // Checked before reading so that ReadAsStringAsync is never called on a null
                // Content.
                if (response.Content == null)
                    return new EnterpriseLoginMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        EnterpriseLoginResult = null
                    };

                // Reading the body is inside the outer try but outside the inner one, so a failure
                // while reading reports as a connection error, not as the generic failure.
                var returnResult = await response.Content.ReadAsStringAsync();
                // A body that is not the expected envelope, or that fails to decrypt or
                // deserialize, logs the raw reply and returns a generic failure instead of
                // throwing.
                try
                {
                    // A body that is not JSON throws a JsonReaderException here. A body of the
                    // literal JSON null yields a null responseMessage, so the next line throws
                    // NullReferenceException; both go to the inner catch.
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    // Decrypt receives only the ciphertext, so the key and IV come from this
                    // call's aes instance; a reply encrypted under another session key cannot
                    // decrypt here and falls to the inner catch.
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // The server's message is returned as decoded, with the server's own Success
                    // and Message values. If the decrypted text is the JSON literal null, Json.NET
                    // returns null and the caller receives null rather than a failure message.
                    return JsonDeserialize<EnterpriseLoginMessage>(decrypt);
                }
                catch (Exception e)
                {
                    // The raw reply is logged first, then the exception, so the log shows exactly
                    // what the server sent.
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    return new EnterpriseLoginMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        EnterpriseLoginResult = null
                    };
                }
            }

            // Reached for any non-2xx status. For example, a 404 reply produces "Internet Error
            // 404. Please check your connection and try again."
            return new EnterpriseLoginMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again.",
                EnterpriseLoginResult = null
            };
        }
        catch (Exception e)
        {
            // Logs the full exception, including the stack trace, since the user only sees the
            // generic connection text.
            Debug.Log(e.ToString());
            return new EnterpriseLoginMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again.",
                EnterpriseLoginResult = null
            };
        }
    }

    /// <summary>
    /// Sends a device id with the MAC address and returns the server's BaseStatusMessage, using the
    /// same envelope and the same failure handling as Login_Enterprise.
    /// </summary>
    public static async Task<BaseStatusMessage> SensorAuthorize(string deviceId)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new HistoryResultMessage
            {
                Success = 0,
                Message = "Verification Failed"
            };

        var aes = new AESEncryption();
        // Each call wraps its own fresh key, so two concurrent SensorAuthorize calls never share
        // session keys or IVs.
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        // Both values are strings, so this method uses a string-valued dictionary while the others
        // use object.
        var sensorAuthorizeDict = new Dictionary<string, string>()
        {
            {"DeviceId", deviceId},
            {"MacAddress", macAddress}
        };

        // A string-valued dictionary serializes to the same JSON shape as an object-valued one
        // when every value is a string.
        var jsonString = JsonSerialize(sensorAuthorizeDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");
        try
        {
            // The content is the JSON envelope sent as UTF-8 with type application/json.
            var response = await httpClient.PostAsync(URL_SENSORAUTHORIZE, content);
            if (response.IsSuccessStatusCode)
            {
                // A null Content gives the generic failure, matching the other endpoints.
                if (response.Content == null)
                    return new BaseStatusMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA."
                    };
                // Read failures here are caught by the outer catch, not the inner one.
                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));
                    // Json.NET ignores reply fields that BaseStatusMessage does not declare, since
                    // JsonDeserialize uses default settings.
                    return JsonDeserialize<BaseStatusMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    return new BaseStatusMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA."
                    };
                }
            }

            // The status code is cast to int, so, for example, HTTP 500 shows as "Internet Error
            // 500".
            return new BaseStatusMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again."
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new BaseStatusMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again."
            };
        }
    }

    /// <summary>
    /// Sends a subject id with the MAC address and returns the server's SubjectLoginMessage. Its
    /// status and connection failure texts say "internet connection" where most other methods say
    /// "connection".
    /// </summary>
    public static async Task<SubjectLoginMessage> Login_Subject(string subjectId)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new SubjectLoginMessage
            {
                Success = 0,
                Message = "Verification Failed",
                SubjectLoginResult = null
            };

        var aes = new AESEncryption();
        // Computed before any network activity, so a failure here throws to the caller.
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        // Only SubjectId and MacAddress are sent; there is no credential in this payload.
        var loginSubjectDict = new Dictionary<string, object>()
        {
            {"SubjectId", subjectId},
            {"MacAddress", macAddress}
        };

        var jsonString = JsonSerialize(loginSubjectDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");
        try
        {
            // Same envelope path as the other JSON endpoints.
            var response = await httpClient.PostAsync(URL_LOGIN_SUBJECT, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new SubjectLoginMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        SubjectLoginResult = null
                    };

                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // SubjectLoginResult is filled from the decrypted reply; the failure branches
                    // all set it to null.
                    return JsonDeserialize<SubjectLoginMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    return new SubjectLoginMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        SubjectLoginResult = null
                    };
                }
            }

            // Non-success statuses include the numeric code, for example "Internet Error 403.
            // Please check your internet connection and try again."
            return new SubjectLoginMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your internet connection and try again.",
                SubjectLoginResult = null
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new SubjectLoginMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your internet connection and try again.",
                SubjectLoginResult = null
            };
        }
    }

    /// <summary>
    /// Sends the registration fields with the MAC address and returns the server's
    /// BaseStatusMessage. All values go out unchanged, with no range or format checks in this
    /// method.
    /// </summary>
    public static async Task<BaseStatusMessage> Register(string name, int age, string sex, string phone, int weight,
        int height,
        string email, string language)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new BaseStatusMessage()
            {
                Success = 0,
                Message = "Verification Failed"
            };

        // A fresh AES instance per call keeps this registration's key and IV separate from any
        // concurrent request.
        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        // Age, Weight and Height go out as JSON numbers, while UploadData sends its numeric fields
        // as strings.
        var registerDict = new Dictionary<string, object>()
        {
            {"Name", name},
            {"Age", age},
            {"Sex", sex},
            {"Phone", phone},
            {"Weight", weight},
            {"Height", height},
            {"Email", email},
            {"Language", language},
            {"MacAddress", macAddress}
        };

        // The resolver choice of false does not matter for the primitive values here; the keys in
        // the dictionary are the names sent.
        var jsonString = JsonSerialize(registerDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");
        try
        {
            // The request body is the single JSON envelope, posted to the registration endpoint.
            var response = await httpClient.PostAsync(URL_REGISTER, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new BaseStatusMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA."
                    };

                var returnResult = await response.Content.ReadAsStringAsync();

                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // The returned object is the server's status; a Success value from the server
                    // is passed through unchanged.
                    return JsonDeserialize<BaseStatusMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    return new BaseStatusMessage()
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA."
                    };
                }
            }

            return new BaseStatusMessage()
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again."
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new BaseStatusMessage()
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again."
            };
        }
    }

    /// <summary>
    /// Posts trial metadata and data files as one multipart request and returns the server's
    /// SingleTrialResultMessage. The metadata goes as the encrypted envelope in a form part named
    /// usercontent, and the files go unencrypted as raw bytes.
    /// </summary>
    public static async Task<SingleTrialResultMessage> UploadData(
        string subjectId,
        string guid,
        int trial,
        string trialName,
        CustomBaseLIne customBaseLine,
        SensorType sensorType,
        int sampleRate,
        DateTime activityStartTime,
        string bsn,
        string mid,
        List<string> filePaths
    )
    {
        // Unlike the login methods, a missing MAC reports a network interface card message rather
        // than "Verification Failed".
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new SingleTrialResultMessage
            {
                Success = 0,
                Message = "Internet Error. Please check your Network Interface Card",
                SingleTrialTestResult = null
            };

        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        // The upload is multipart: one encrypted JSON part plus one raw part per file.
        var httpContent = new MultipartFormDataContent();


        // CustomBaseLine is nested as an object and serialized with the false resolver, so its
        // members go out under their C# names, even if CustomBaseLIne declares JsonProperty names.
        var usercontentDict = new Dictionary<string, object>()
        {
            {"SubjectId", subjectId},
            {"FileGuid", guid},
            {"Trial", trial.ToString()},
            {"TrialName", trialName},
            {"CustomBaseLine", customBaseLine},
            {"SensorType", sensorType.ToString()},
            {"SampleRate", sampleRate.ToString()},
            {"ActivityStartTime", activityStartTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)},
            {"BSN", bsn},
            {"MID", mid},
            {"MacAddress", macAddress}
        };

        // The numeric fields were converted with ToString above, so trial 3 and sampleRate 100 are
        // sent as "3" and "100". SensorType is sent as its enum member name.
        var jsonString = JsonSerialize(usercontentDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        // The same envelope as the other methods, but it becomes a form part rather than the whole
        // request body.
        var AesMessage = JsonSerialize(
            new RequestMessage
            {
                SessionKey = Convert.ToBase64String(sessionKey),
                Iv = Convert.ToBase64String(aes.GetIV()),
                Message = Convert.ToBase64String(encryptedBytes)
            }, true
        );

        //post data
        var usercontent = new StringContent(AesMessage);
        // Overwrites StringContent's default text/plain type on this part.
        usercontent.Headers.ContentType = new MediaTypeHeaderValue("multipart/form-data");

        //post file
        httpContent.Add(usercontent, "usercontent");
        // Parts are named file1, file2 and so on, in list order. An empty list uploads only the
        // metadata part.
        for (var i = 0; i < filePaths.Count; i++)
        {
            // Each file is read whole into memory before sending, and a missing path throws here,
            // outside the try. The caller then gets an exception instead of a failure message.
            var fileContent = new ByteArrayContent(File.ReadAllBytes(filePaths[i]));
            // Each file part's type is set to multipart/form-data, matching the metadata part's
            // type.
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data");
            // Path.GetFileName sends only the last path segment as the part's file name, so a path
            // ending in "run.csv" is sent with file name "run.csv" and no directories.
            httpContent.Add(fileContent, "file" + (i + 1), Path.GetFileName(filePaths[i]));
        }

        // Files are already read into memory at this point, so only the post and reply handling
        // are guarded.
        try
        {
            // The whole multipart body, with every file's bytes, goes in a single POST.
            var response = await httpClient.PostAsync(URL_UPLOADDATA, httpContent);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new SingleTrialResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        SingleTrialTestResult = null
                    };

                // Read failures here go to the outer catch and report as a connection error.
                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // SingleTrialTestResult comes from the decrypted reply on success.
                    return JsonDeserialize<SingleTrialResultMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    // This failure text comes from LanguageManager via the "CannotCalculate" key,
                    // so it follows the current language, unlike the fixed English texts
                    // elsewhere.
                    return new SingleTrialResultMessage
                    {
                        Success = 0,
                        Message = SingletonWithMono<LanguageManager>.Instance.GetText("CannotCalculate"),
                        SingleTrialTestResult = null
                    };
                }
            }

            // A non-success status on the upload reports its numeric code, for example "Internet
            // Error 413".
            return new SingleTrialResultMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again.",
                SingleTrialTestResult = null
            };
        }
        catch (Exception e)
        {
            // Covers network errors during the upload and errors while reading the reply.
            Debug.Log(e.ToString());
            return new SingleTrialResultMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again.",
                SingleTrialTestResult = null
            };
        }
    }

    /// <summary>
    /// Sends the BSN value with the MAC address and returns the server's
    /// SubjectSummaryResultMessage.
    /// </summary>
    public static async Task<SubjectSummaryResultMessage> SubjectList(string bsn)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new SubjectSummaryResultMessage
            {
                Success = 0,
                Message = "Verification Failed",
                SubjectSummaryResult = null
            };

        // A fresh session key per request, like the other endpoints.
        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        var subjectListDict = new Dictionary<string, object>()
        {
            {"BSN", bsn},
            {"MacAddress", macAddress}
        };

        // Serialized with false; only the two string values are in this payload.
        var jsonString = JsonSerialize(subjectListDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");
        try
        {
            // Same envelope and reply handling as Login_Enterprise.
            var response = await httpClient.PostAsync(URL_SUBJECT_LIST, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new SubjectSummaryResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        SubjectSummaryResult = null
                    };

                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // SubjectSummaryResult is filled from the decrypted reply; every local failure
                    // sets it to null.
                    return JsonDeserialize<SubjectSummaryResultMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    return new SubjectSummaryResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        SubjectSummaryResult = null
                    };
                }
            }

            return new SubjectSummaryResultMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again.",
                SubjectSummaryResult = null
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new SubjectSummaryResultMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again.",
                SubjectSummaryResult = null
            };
        }
    }

    /// <summary>
    /// Sends a subject id with the MAC address and returns the server's HistoryResultMessage.
    /// </summary>
    public static async Task<HistoryResultMessage> HistoryList(string subjectId)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new HistoryResultMessage
            {
                Success = 0,
                Message = "Verification Failed"
            };

        // Key generation and wrapping happen before the try and throw to the caller on failure.
        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());
        var historyListDict = new Dictionary<string, object>()
        {
            {"SubjectId", subjectId},
            {"MacAddress", macAddress}
        };

        var jsonString = JsonSerialize(historyListDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");
        try
        {
            // Posted to the history list endpoint with the JSON envelope.
            var response = await httpClient.PostAsync(URL_HISTORY_LIST, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new HistoryResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        HistoryResult = null
                    };

                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // HistoryResult comes from the decrypted reply on success.
                    return JsonDeserialize<HistoryResultMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(returnResult);
                    Debug.Log(e.ToString());
                    return new HistoryResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        HistoryResult = null
                    };
                }
            }

            return new HistoryResultMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again.",
                HistoryResult = null
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new HistoryResultMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again.",
                HistoryResult = null
            };
        }
    }

    /// <summary>
    /// Sends an activity id and a file extension with the MAC address and returns the server's
    /// DownloadUrlResultMessage. Its reply-handling failure uses the localized "CannotCalculate"
    /// text.
    /// </summary>
    public static async Task<DownloadUrlResultMessage> GetDownloadUrl(string activityId, string fileExtension)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new DownloadUrlResultMessage
            {
                Success = 0,
                Message = "Internet Error. Please check your Network Interface Card",
                DownloadUrlResult = null
            };

        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        var getDownloadUrlDict = new Dictionary<string, object>()
        {
            {"ActivityId", activityId},
            {"FileExtension", fileExtension},
            {"MacAddress", macAddress}
        };

        // FileExtension is passed through exactly as the caller gave it.
        var jsonString = JsonSerialize(getDownloadUrlDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");

        try
        {
            // The same envelope path, posted to URL_GET_PDF_DOWNLOAD_URL.
            var response = await httpClient.PostAsync(URL_GET_PDF_DOWNLOAD_URL, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new DownloadUrlResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        DownloadUrlResult = null
                    };

                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));
                    return JsonDeserialize<DownloadUrlResultMessage>(decrypt);
                }
                catch (Exception e)
                {
                    // Logs the exception before the raw reply, the reverse of the order in the
                    // first endpoint methods.
                    Debug.Log(e.ToString());
                    Debug.Log(returnResult);
                    return new DownloadUrlResultMessage
                    {
                        Success = 0,
                        Message = SingletonWithMono<LanguageManager>.Instance.GetText("CannotCalculate"),
                        DownloadUrlResult = null
                    };
                }
            }

            return new DownloadUrlResultMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again.",
                DownloadUrlResult = null
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new DownloadUrlResultMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again.",
                DownloadUrlResult = null
            };
        }
    }


    /// <summary>
    /// Sends an activity id with the MAC address and returns the server's
    /// SingleSessionResultMessage, whose result list is SingleTrialTestResults.
    /// </summary>
    public static async Task<SingleSessionResultMessage> SingleSessionResult(string activityId)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new SingleSessionResultMessage
            {
                Success = 0,
                Message = "Internet Error. Please check your Network Interface Card",
                SingleTrialTestResults = null
            };

        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        var singleSessionResultDict = new Dictionary<string, object>()
        {
            {"ActivityId", activityId},
            {"MacAddress", macAddress}
        };

        // Serialized with false, as for every inner payload.
        var jsonString = JsonSerialize(singleSessionResultDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");

        try
        {
            // Posted to URL_HISTORY_SINGLESESSIONRESULT.
            var response = await httpClient.PostAsync(URL_HISTORY_SINGLESESSIONRESULT, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new SingleSessionResultMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA.",
                        SingleTrialTestResults = null
                    };

                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));

                    // The plaintext is deserialized straight into SingleSessionResultMessage with
                    // default Json.NET settings.
                    return JsonDeserialize<SingleSessionResultMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    Debug.Log(returnResult);
                    // This repeats the parse and decrypt that just failed, so it can throw again
                    // from inside the catch and leave the method with an exception.
                    Debug.Log(
                        aes.Decrypt(Convert.FromBase64String(JsonDeserialize<ResponseMessage>(returnResult).Message)));
                    // Reached only if the repeated decrypt above did not throw; the localized
                    // "CannotCalculate" text is returned.
                    return new SingleSessionResultMessage
                    {
                        Success = 0,
                        Message = SingletonWithMono<LanguageManager>.Instance.GetText("CannotCalculate"),
                        SingleTrialTestResults = null
                    };
                }
            }

            return new SingleSessionResultMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again.",
                SingleTrialTestResults = null
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new SingleSessionResultMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again.",
                SingleTrialTestResults = null
            };
        }
    }

    /// <summary>
    /// Writes the file only on a success status. Other statuses and errors write nothing and report
    /// nothing to the caller, apart from a log line.
    /// </summary>
    public static async Task DownloadFileFromUrl(string url, string filePath)
    {
        // Only this method skips the envelope. It sends no MAC address and no encryption, and uses
        // the URL exactly as given.
        try
        {
            // GetAsync reads the full response into memory by default before returning, so large
            // files are held whole before writing.
            var response = await httpClient.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // The bytes are written unchanged; nothing is decrypted.
                var fileData = await response.Content.ReadAsByteArrayAsync();
                // WriteAllBytesAsync replaces any existing file at filePath.
                await File.WriteAllBytesAsync(filePath, fileData);
            }
        }
        catch (Exception e)
        {
            // Covers request failures and file write failures, such as a missing target directory;
            // in every case the method simply completes.
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Sends an activity id, trial number and new trial name with the MAC address and returns the
    /// server's BaseStatusMessage.
    /// </summary>
    public static async Task<BaseStatusMessage> UpdateTrialName(string activityId, int trial, string trialName)
    {
        var macAddress = GetMacAddress();
        if (string.IsNullOrEmpty(macAddress))
            return new BaseStatusMessage
            {
                Success = 0,
                Message = "Internet Error. Please check your Network Interface Card"
            };

        var aes = new AESEncryption();
        var sessionKey = rsa.Encrypt(aes.GetSessionKey());

        // Trial goes out as a JSON number here, while UploadData sends it as a string: trial 2 is
        // "Trial":2 here and "Trial":"2" there.
        var updateTrialNameDict = new Dictionary<string, object>()
        {
            {"ActivityId", activityId},
            {"Trial", trial},
            {"TrialName", trialName},
            {"MacAddress", macAddress}
        };

        var jsonString = JsonSerialize(updateTrialNameDict, false);
        var encryptedBytes = aes.Encrypt(jsonString);


        var content = new StringContent(
            JsonSerialize(
                new RequestMessage
                {
                    SessionKey = Convert.ToBase64String(sessionKey),
                    Iv = Convert.ToBase64String(aes.GetIV()),
                    Message = Convert.ToBase64String(encryptedBytes)
                }, true), Encoding.UTF8, "application/json");

        try
        {
            // Posted to URL_UPDATETRIALNAME with the JSON envelope.
            var response = await httpClient.PostAsync(URL_UPDATETRIALNAME, content);
            if (response.IsSuccessStatusCode)
            {
                if (response.Content == null)
                    return new BaseStatusMessage
                    {
                        Success = 0,
                        Message = "An Error Occurred! Please Contact PELNEZA."
                    };

                var returnResult = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseMessage = JsonDeserialize<ResponseMessage>(returnResult);
                    var decrypt = aes.Decrypt(Convert.FromBase64String(responseMessage.Message));
                    // The server's status is passed back as decoded.
                    return JsonDeserialize<BaseStatusMessage>(decrypt);
                }
                catch (Exception e)
                {
                    Debug.Log(e.ToString());
                    Debug.Log(returnResult);
                    return new BaseStatusMessage
                    {
                        Success = 0,
                        Message = SingletonWithMono<LanguageManager>.Instance.GetText("CannotCalculate")
                    };
                }
            }

            // Non-success statuses report the numeric code, as in the other endpoints.
            return new BaseStatusMessage
            {
                Success = 0,
                Message = "Internet Error " + (int)response.StatusCode +
                          ". Please check your connection and try again."
            };
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            return new BaseStatusMessage
            {
                Success = 0,
                Message = "Internet connection error. Please check your connection and try again."
            };
        }
    }

    /// <summary>
    /// Takes the first interface that is up, has a non-empty hardware address and at least one
    /// gateway. Returns an empty string when none qualifies, and the result depends on the order
    /// the platform enumerates interfaces in.
    /// </summary>
    private static string GetMacAddress()
    {
        // Interfaces are queried on every request and nothing is cached, so the address sent can
        // change between calls if interfaces go up or down.
        var nics = NetworkInterface.GetAllNetworkInterfaces();
        var macAddress = string.Empty;
        foreach (var nic in nics)
        {
            // All three tests must hold. An interface that is up but has no gateway, or has a
            // gateway but an empty hardware address, is skipped.
            if (nic.GetPhysicalAddress().ToString() != string.Empty &&
                nic.OperationalStatus == OperationalStatus.Up &&
                nic.GetIPProperties().GatewayAddresses.FirstOrDefault() != null)
            {
                // PhysicalAddress.ToString gives uppercase hex with no separators.
                macAddress = nic.GetPhysicalAddress().ToString();
                // The first match wins; for example, hardware bytes 0A 1B 2C 3D 4E 5F give
                // "0A1B2C3D4E5F", and later interfaces are not examined.
                break;
            }
        }

        // string.Empty when nothing matched, which every endpoint method treats as a failure
        // before building any request.
        return macAddress;
    }

    /// <summary>
    /// Mutates the shared settings. true uses the default resolver, which honors JsonProperty
    /// names, and false uses the resolver that ignores them.
    /// </summary>
    public static string JsonSerialize(object o, bool useJsonProperty)
    {
        // With true, the envelope keeps its attribute names, such as "IV" and "SessionKey". With
        // false, a new IgnoreJsonPropertyNameContractResolver is built on every call.
        if (useJsonProperty)
            settings.ContractResolver = null;
        else
            settings.ContractResolver = new IgnoreJsonPropertyNameContractResolver();
        return JsonConvert.SerializeObject(o, settings);
    }

    private static T JsonDeserialize<T>(string json)
    {
        // Uses Json.NET's default settings, not the shared settings, so the resolver JsonSerialize
        // last set has no effect on reading replies.
        return JsonConvert.DeserializeObject<T>(json);
    }
}
