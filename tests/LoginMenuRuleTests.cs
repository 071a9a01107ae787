/*
 * Checks the groundwork below the screens. It scans the project's scripts for every language key
 * they request and loads each language file through LanguageManager in a Host. It round-trips
 * AESEncryption. It calls every HttpTool method with no server reachable, and with
 * HttpTool.httpClient swapped for a Reply handler, to check the failure messages and the encrypted
 * envelopes posted. The failure message depends on LoginMenuTests.NoMac, so each expectation has
 * two forms. The shared English.txt and HttpTool.httpClient are put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the login, menu and settings rest on: the language files and their loader, the
/// request cipher and HttpTool's failure results.
/// </summary>
public class LoginMenuRuleTests
{
    /// <summary>
    /// The message most calls return when the server cannot be reached; Login_Subject's differs and
    /// is spelled out inline.
    /// </summary>
    private const string Unreachable = "Internet connection error. Please check your connection and try again.";

    /// <summary>
    /// Answers every request with the given reply and keeps what was sent.
    /// </summary>
    private class Reply : HttpMessageHandler
    {
        private readonly HttpStatusCode status;
        private readonly string body;
        /// <summary>
        /// Request bodies in the order sent, read by the test after the calls to parse the
        /// envelopes.
        /// </summary>
        public readonly List<string> sent = new List<string>();

        public Reply(HttpStatusCode status, string body)
        {
            this.status = status;
            this.body = body;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            // The body is read before replying, so each call's envelope is kept even when the
            // reply is an error status.
            sent.Add(await request.Content.ReadAsStringAsync());
            return new HttpResponseMessage(status) { Content = new StringContent(body) };
        }
    }

    [Fact]
    public void LanguageFilesHoldEveryKeyTheScriptsAskForAndLoadCrlfAndLineBreaks()
    {
        string root = AppDomain.CurrentDomain.BaseDirectory;
        // Walks up from the binary folder to the first parent that holds Assets, the project root.
        while (!Directory.Exists(Path.Combine(root, "Assets")))
        {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        string code = string.Concat(Directory.GetFiles(Path.Combine(root, "Assets/Scripts"), "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
        // Two patterns collect keys: literal GetText("Key") calls, and
        // GetText(SettingPanel.X.ToString()) calls, where the enum member's name is the key.
        // Distinct drops repeats. The two asserts below prove each pattern matched, so an empty
        // list cannot pass.
        var keys = Regex.Matches(code, @"GetText\(""(\w+)""\)").Cast<Match>().Select(m => m.Groups[1].Value)
            .Concat(Regex.Matches(code, @"GetText\(SettingPanel\.(\w+)\.ToString\(\)\)").Cast<Match>().Select(m => m.Groups[1].Value))
            .Distinct().ToList();
        Assert.Contains("FillAllRequiredFields", keys);
        Assert.Contains("Sensor", keys);

        // The test rewrites English.txt here and expects LoadLanguage to pick up the change, so
        // this is the copy the loader reads.
        string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/LanguageDatas");
        string english = Path.Combine(folder, "English.txt");
        string shipped = File.ReadAllText(english);
        using var host = new Host(1);
        // Each enum value, stored as SubtitleLanguage, selects the file named after it. Every key
        // must give non-empty text. Every line must split on ':' into exactly two parts, so a
        // blank line (1 part) or a colon in a value (3 parts) fails.
        foreach (LanguageManager.Language language in Enum.GetValues(typeof(LanguageManager.Language)))
        {
            PlayerPrefs.SetInt("SubtitleLanguage", (int)language);
            LanguageManager.Instance.LoadLanguage();
            Assert.Empty(keys.Where(k => LanguageManager.Instance.GetText(k) == ""));
            Assert.Empty(File.ReadAllLines(Path.Combine(folder, language + ".txt")).Where(l => l.Split(':').Length != 2));
        }

        try
        {
            // CRLF endings, a blank line and a literal backslash-n. Loading must drop the CR, skip
            // the blank line (so the count is 2) and turn \n into a real line break. The open
            // Login button must show the new text in upper case.
            File.WriteAllText(english, "Login:Log in\r\n\r\nSensorSetupTip1Text:Strap it on\\nthen press Next\r\n");
            // The value 1 selects English here, the file just rewritten.
            PlayerPrefs.SetInt("SubtitleLanguage", 1);
            LanguageManager.Instance.LoadLanguage();
            Assert.Equal("LOG IN", host.Show("Login/loginBtn_GO"));
            Assert.Equal("Strap it on\nthen press Next", LanguageManager.Instance.GetText("SensorSetupTip1Text"));
            Assert.Equal(2, LanguageManager.Instance.dictionary.Count);
        }
        finally
        {
            File.WriteAllText(english, shipped);
        }
    }

    [Fact]
    public void AesRoundTripsUtf8WithAFreshKeyAndIvPerInstance()
    {
        // Each instance makes its own key and IV at construction; a and b share nothing.
        var a = new AESEncryption();
        var b = new AESEncryption();
        string json = "{\"Username\":\"使用者\",\"Password\":\"p@ss\"}";
        byte[] cipher = a.Encrypt(json);
        Assert.Equal(json, a.Decrypt(cipher));
        // AES works in 16-byte blocks, so padded output is a multiple of 16; a 32-byte key means
        // AES-256.
        Assert.Equal(0, cipher.Length % 16);
        Assert.Equal(32, a.GetSessionKey().Length);
        Assert.Equal(16, a.GetIV().Length);
        Assert.NotEqual(a.GetSessionKey(), b.GetSessionKey());
        Assert.NotEqual(a.GetIV(), b.GetIV());
        Assert.NotEqual(cipher, b.Encrypt(json));
        string other;
        try
        {
            // With b's key and IV, decryption either throws on bad padding or yields other text;
            // both count as not matching.
            other = b.Decrypt(cipher);
        }
        catch (CryptographicException)
        {
            other = null;
        }
        Assert.NotEqual(json, other);
    }

    [Fact]
    public async Task EveryHttpToolCallReturnsItsOwnFailureHere()
    {
        string noCard = "Internet Error. Please check your Network Interface Card";
        // Each entry's call starts when the array is built, so the calls run together and are
        // awaited in order below.
        var calls = new (Task<BaseStatusMessage> call, string expected)[]
        {
            (Call(HttpTool.Login_Enterprise("alice", "s3cret")), LoginMenuTests.Expected("Verification Failed", Unreachable)),
            (HttpTool.SensorAuthorize("D4:22:CD:00:01:02"), LoginMenuTests.Expected("Verification Failed", Unreachable)),
            (Call(HttpTool.Login_Subject("rider1")), LoginMenuTests.Expected("Verification Failed", "Internet connection error. Please check your internet connection and try again.")),
            (HttpTool.Register("Rider", 30, "M", "0912", 70, 180, "r@x.example", "English"), LoginMenuTests.Expected("Verification Failed", Unreachable)),
            (Call(HttpTool.UploadData("s1", "g1", 1, "Trial1", new CustomBaseLIne(), SensorType.ALDA, 100, DateTime.Now, "bsn", "mid", new List<string>())), LoginMenuTests.Expected(noCard, Unreachable)),
            (Call(HttpTool.SubjectList("bsn")), LoginMenuTests.Expected("Verification Failed", Unreachable)),
            (Call(HttpTool.HistoryList("s1")), LoginMenuTests.Expected("Verification Failed", Unreachable)),
            (Call(HttpTool.GetDownloadUrl("a1", "pdf")), LoginMenuTests.Expected(noCard, Unreachable)),
            (Call(HttpTool.SingleSessionResult("a1")), LoginMenuTests.Expected(noCard, Unreachable)),
            (HttpTool.UpdateTrialName("a1", 1, "Seat up"), LoginMenuTests.Expected(noCard, Unreachable)),
        };
        foreach (var (call, expected) in calls)
        {
            BaseStatusMessage result = await call;
            // A Success of 0 marks a failed call.
            Assert.Equal(0, result.Success);
            Assert.Equal(expected, result.Message);
        }
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
        // The download fails here, and no partial file may be left behind.
        await HttpTool.DownloadFileFromUrl(HttpTool.DOMAIN + "/report.pdf", file);
        Assert.False(File.Exists(file));
    }

    /// <summary>
    /// Task&lt;T&gt; does not convert to Task&lt;BaseStatusMessage&gt; because Task is not
    /// covariant, so awaiting inside this method gives the base-typed task the array needs.
    /// </summary>
    private static async Task<BaseStatusMessage> Call<T>(Task<T> call) where T : BaseStatusMessage
    {
        return await call;
    }

    [Fact]
    public async Task HttpToolSealsEachRequestAndTurnsBadRepliesIntoItsOwnResults()
    {
        // httpClient is static and shared by all calls, so the real client is saved and restored
        // in finally.
        HttpClient real = HttpTool.httpClient;
        var down = new Reply(HttpStatusCode.ServiceUnavailable, "");
        var garbled = new Reply(HttpStatusCode.OK, "<html>maintenance</html>");
        try
        {
            HttpTool.httpClient = new HttpClient(down);
            EnterpriseLoginMessage first = await HttpTool.Login_Enterprise("alice", "s3cret");
            // A second identical call to the same handler gives two envelopes whose IVs are
            // compared below.
            await HttpTool.Login_Enterprise("alice", "s3cret");
            HttpTool.httpClient = new HttpClient(garbled);
            EnterpriseLoginMessage second = await HttpTool.Login_Enterprise("alice", "s3cret");

            // With no qualifying MAC, the test expects the call to return before sending, so the
            // handler sees nothing.
            if (LoginMenuTests.NoMac)
            {
                Assert.Empty(down.sent);
                Assert.Equal("Verification Failed", first.Message);
                return;
            }
            // The 503 status shows in the message. The HTML body does not parse, which gives the
            // generic error and a null result.
            Assert.Equal("Internet Error 503. Please check your connection and try again.", first.Message);
            Assert.Equal("An Error Occurred! Please Contact PELNEZA.", second.Message);
            Assert.Null(second.EnterpriseLoginResult);
            var envelopes = down.sent.Concat(garbled.sent).Select(JObject.Parse).ToList();
            // Three envelopes: two sent to down and one to garbled.
            Assert.Equal(3, envelopes.Count);
            foreach (JObject e in envelopes)
            {
                // The names must match in this exact order.
                Assert.Equal(new[] { "SessionKey", "IV", "Message" }, e.Properties().Select(p => p.Name));
                // SessionKey decodes to 128 bytes, not the 32-byte raw AES key, so the key is not
                // sent as is.
                Assert.Equal(128, Convert.FromBase64String((string)e["SessionKey"]).Length);
                Assert.Equal(16, Convert.FromBase64String((string)e["IV"]).Length);
                Assert.Equal(0, Convert.FromBase64String((string)e["Message"]).Length % 16);
                // Message must be ciphertext: whole blocks, with no username readable as UTF-8.
                Assert.DoesNotContain("alice", Encoding.UTF8.GetString(Convert.FromBase64String((string)e["Message"])));
            }
            // Two identical logins carry different IVs, so each request encrypts with fresh
            // values.
            Assert.NotEqual((string)envelopes[0]["IV"], (string)envelopes[1]["IV"]);
        }
        finally
        {
            HttpTool.httpClient = real;
        }
    }
}
