// Stand-in for the SimplePatchTool plug-in, written from its one caller here (LauncherManager): a
// patcher that checks the update server's version info against the installed version
// (Application.version) and, when a newer one is listed, downloads its files for a self patch; a
// listener whose events the patcher raises on the player loop; the executable paths; and a real
// check of an XML-DSig signature on the downloaded version info.
//
// The version info is a plain XML file that this stand-in defines:
//   <VersionInfo>
//     <Version>1.2.0</Version>
//     <Files>
//       <File Url="Files/BikeFitting.exe" Path="BikeFitting.exe"/>
//     </Files>
//   </VersionInfo>
// Url is absolute or relative to the version info's address; Path is where the file goes in the
// self patch folder (<rootPath>/SelfPatcherFiles). A signature, if any, is a <Signature> element in
// the root. Addresses go through UrlRewrite (the URL_REWRITE setting).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using SimplePatchToolCore;
using SimplePatchToolSecurity;
using SimplePatchToolUnity;
using UnityEngine.Networking;

namespace SimplePatchToolCore
{
    public enum PatchOperation
    {
        CheckingForUpdates,
        SelfPatching
    }

    public enum PatchResult
    {
        Success,
        AlreadyUpToDate,
        Failed
    }

    /// <summary>
    /// What OnProgressChanged and OnOverallProgressChanged carry: a percentage (0..100) and a text.
    /// </summary>
    public class PatchProgress
    {
        internal PatchProgress(float percentage, string progressInfo)
        {
            Percentage = percentage;
            ProgressInfo = progressInfo;
        }

        public float Percentage { get; }

        public string ProgressInfo { get; }
    }

    /// <summary>
    /// One operation at a time runs on a worker thread. Its log lines, progress and end are posted
    /// through the SynchronizationContext of the thread that created the patcher (the player loop),
    /// in order; the end (Result, FailDetails, IsRunning false, then OnFinish) is one posted step,
    /// so the loop never sees a finished operation before the events that came from it.
    /// </summary>
    public class SimplePatchTool
    {
        private const string SelfPatchFolder = "SelfPatcherFiles";

        private static readonly HttpClient client = new HttpClient();

        private readonly string rootPath;
        private readonly string versionInfoUrl;
        private readonly SynchronizationContext context;
        private PatcherListener listener;
        private XMLVerifier versionInfoVerifier;
        private CancellationTokenSource cancel;
        private VersionInfo patch;
        private volatile bool running;

        internal SimplePatchTool(string rootPath, string versionInfoUrl)
        {
            this.rootPath = rootPath;
            this.versionInfoUrl = versionInfoUrl;
            context = SynchronizationContext.Current;
        }

        public bool IsRunning => running;

        public PatchOperation Operation { get; private set; }

        public PatchResult Result { get; private set; } = PatchResult.Failed;

        public string FailDetails { get; private set; }

        public SimplePatchTool SetListener(PatcherListener listener)
        {
            this.listener = listener;
            return this;
        }

        /// <summary>
        /// Run on the downloaded version info before it is read; false fails the check.
        /// </summary>
        public void UseVersionInfoVerifier(XMLVerifier verifier)
        {
            versionInfoVerifier = verifier;
        }

        /// <summary>
        /// Accepted, but never run: this stand-in's version info lists the files itself, so there is
        /// no separate patch info to verify.
        /// </summary>
        public void UsePatchInfoVerifier(XMLVerifier verifier)
        {
        }

        /// <summary>
        /// Starts a check in the background (false if an operation is running). The version info has
        /// no hashes or sizes, so with either flag only the version is compared. Ends with
        /// AlreadyUpToDate (same or older), Success (newer: a patch is available) or Failed.
        /// </summary>
        public bool CheckForUpdates(bool checkVersionOnly)
        {
            if (running)
            {
                return false;
            }
            patch = null;
            Begin(PatchOperation.CheckingForUpdates, CheckAsync);
            return true;
        }

        /// <summary>
        /// Downloads the files of the patch that the last check found into the self patch folder
        /// (false if an operation is running or no patch was found). Only self patching is stood in
        /// for; Run(false) returns false.
        /// </summary>
        public bool Run(bool selfPatching)
        {
            VersionInfo found = patch;
            if (running || !selfPatching || found == null)
            {
                return false;
            }
            Begin(PatchOperation.SelfPatching, token => DownloadAsync(found, token));
            return true;
        }

        /// <summary>
        /// Only logs what it would start: no self patcher exists here.
        /// </summary>
        public void ApplySelfPatch(string selfPatcherExecutable, string postSelfPatchExecutable)
        {
            Log($"Would run \"{selfPatcherExecutable}\" to apply {Path.Combine(rootPath, SelfPatchFolder)} and then start \"{postSelfPatchExecutable}\"");
        }

        public void Cancel()
        {
            cancel?.Cancel();
        }

        private void Begin(PatchOperation operation, Func<CancellationToken, Task<PatchResult>> work)
        {
            running = true;
            Operation = operation;
            Result = PatchResult.Failed;
            FailDetails = null;
            cancel = new CancellationTokenSource();
            CancellationToken token = cancel.Token;
            Task.Run(() => Work(work, token));
        }

        private async Task Work(Func<CancellationToken, Task<PatchResult>> work, CancellationToken token)
        {
            PatchResult result;
            string details = null;
            try
            {
                result = await work(token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                result = PatchResult.Failed;
                details = token.IsCancellationRequested ? "Cancelled"
                    : ex is PatchFailedException ? ex.Message : ex.GetBaseException().Message;
            }
            Post(() =>
            {
                Result = result;
                FailDetails = details;
                running = false;
                if (result == PatchResult.Failed)
                {
                    listener?.RaiseLog("Failed: " + details);
                }
                listener?.RaiseFinish();
            });
        }

        private async Task<PatchResult> CheckAsync(CancellationToken token)
        {
            Log("Checking for updates: " + versionInfoUrl);
            string xml;
            using (HttpResponseMessage response = await GetAsync(versionInfoUrl, token).ConfigureAwait(false))
            {
                xml = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            if (versionInfoVerifier != null && !versionInfoVerifier(ref xml))
            {
                throw new PatchFailedException("The version info at " + versionInfoUrl + " could not be verified");
            }
            VersionInfo info = VersionInfo.Parse(xml, versionInfoUrl);
            if (!Version.TryParse(UnityEngine.Application.version, out Version installed))
            {
                throw new PatchFailedException("The installed version is not a version number: " + UnityEngine.Application.version);
            }
            Log($"Installed version {installed}, latest version {info.Version}");
            if (info.Version <= installed)
            {
                Log("Already up to date");
                return PatchResult.AlreadyUpToDate;
            }
            patch = info;
            Log($"A patch is available: version {info.Version}, {info.Files.Count} files");
            return PatchResult.Success;
        }

        private async Task<PatchResult> DownloadAsync(VersionInfo info, CancellationToken token)
        {
            string folder = Path.GetFullPath(Path.Combine(rootPath, SelfPatchFolder));
            Log($"Downloading version {info.Version} ({info.Files.Count} files) to {folder}");
            OverallProgress(0f, $"0/{info.Files.Count} files");
            var buffer = new byte[81920];
            for (int i = 0; i < info.Files.Count; i++)
            {
                PatchFile file = info.Files[i];
                string target = Path.GetFullPath(Path.Combine(folder, file.Path));
                if (!target.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                {
                    throw new PatchFailedException("A file path leaves the self patch folder: " + file.Path);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                Progress(0f, "Downloading " + file.Path);
                long size = 0;
                using (HttpResponseMessage response = await GetAsync(file.Url, token).ConfigureAwait(false))
                using (Stream input = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                using (FileStream output = File.Create(target))
                {
                    long? length = response.Content.Headers.ContentLength;
                    int shown = 0;
                    int read;
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        size += read;
                        int percent = length > 0 ? (int)(size * 100 / length.Value) : 0;
                        if (percent > shown && percent < 100)
                        {
                            shown = percent;
                            Progress(percent, $"Downloading {file.Path}: {size}/{length} bytes");
                        }
                    }
                }
                Progress(100f, $"Downloaded {file.Path}: {size} bytes");
                OverallProgress((i + 1) * 100f / info.Files.Count, $"{i + 1}/{info.Files.Count} files");
                Log("Downloaded " + file.Path);
            }
            Log("The self patch files are ready in " + folder);
            return PatchResult.Success;
        }

        /// <summary>
        /// A GET whose status is 2xx; the headers are read, the body is left to the caller.
        /// </summary>
        private static async Task<HttpResponseMessage> GetAsync(string url, CancellationToken token)
        {
            string address = UrlRewrite.Apply(url);
            HttpResponseMessage response;
            try
            {
                response = await client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                throw new PatchFailedException($"Can't reach {address}: {ex.GetBaseException().Message}");
            }
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new PatchFailedException($"Can't download {address}: {(int)response.StatusCode} {response.ReasonPhrase}");
            }
            return response;
        }

        private void Log(string line)
        {
            Post(() => listener?.RaiseLog(line));
        }

        private void Progress(float percentage, string info)
        {
            var progress = new PatchProgress(percentage, info);
            Post(() => listener?.RaiseProgress(progress));
        }

        private void OverallProgress(float percentage, string info)
        {
            var progress = new PatchProgress(percentage, info);
            Post(() => listener?.RaiseOverallProgress(progress));
        }

        /// <summary>
        /// On the creating thread's context when there is one, else right away.
        /// </summary>
        private void Post(Action action)
        {
            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        private class PatchFailedException : Exception
        {
            public PatchFailedException(string message) : base(message)
            {
            }
        }

        private class PatchFile
        {
            public string Url;
            public string Path;
        }

        private class VersionInfo
        {
            public Version Version;
            public List<PatchFile> Files;

            public static VersionInfo Parse(string xml, string address)
            {
                XElement root;
                try
                {
                    root = XDocument.Parse(xml).Root;
                }
                catch (XmlException ex)
                {
                    throw new PatchFailedException("The version info at " + address + " is not XML: " + ex.Message);
                }
                string version = root.Name.LocalName == "VersionInfo" ? (string)root.Element("Version") : null;
                if (!Version.TryParse(version?.Trim() ?? "", out Version number))
                {
                    throw new PatchFailedException("The version info at " + address + " has no valid <VersionInfo><Version>");
                }
                var files = new List<PatchFile>();
                foreach (XElement f in root.Elements("Files").Elements("File"))
                {
                    string url = (string)f.Attribute("Url");
                    string path = (string)f.Attribute("Path");
                    if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(path))
                    {
                        throw new PatchFailedException("The version info at " + address + " has a <File> without Url or Path");
                    }
                    files.Add(new PatchFile { Url = new Uri(new Uri(address), url).AbsoluteUri, Path = path });
                }
                return new VersionInfo { Version = number, Files = files };
            }
        }
    }

    public static class PatchUtils
    {
        /// <summary>
        /// The running program (the entry assembly, else the command line's first argument) in the
        /// folder it runs from.
        /// </summary>
        public static string GetCurrentExecutablePath()
        {
            string location = Assembly.GetEntryAssembly()?.Location;
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileName(string.IsNullOrEmpty(location) ? Environment.GetCommandLineArgs()[0] : location));
        }

        /// <summary>
        /// Beside the running program; it need not exist (here it never does).
        /// </summary>
        public static string GetDefaultSelfPatcherExecutablePath(string selfPatcherExecutableName)
        {
            return Path.Combine(Path.GetDirectoryName(GetCurrentExecutablePath()), selfPatcherExecutableName);
        }
    }
}

namespace SimplePatchToolUnity
{
    public static class SPTUtils
    {
        /// <summary>
        /// A patcher for the program in rootPath, whose events are raised on the calling thread's
        /// SynchronizationContext (the player loop).
        /// </summary>
        public static SimplePatchTool CreatePatcher(string rootPath, string versionInfoURL)
        {
            return new SimplePatchTool(rootPath, versionInfoURL);
        }
    }

    public class PatcherListener
    {
        public event Action<string> OnLogReceived;

        public event Action<PatchProgress> OnProgressChanged;

        public event Action<PatchProgress> OnOverallProgressChanged;

        public event Action OnFinish;

        internal void RaiseLog(string line)
        {
            OnLogReceived?.Invoke(line);
        }

        internal void RaiseProgress(PatchProgress progress)
        {
            OnProgressChanged?.Invoke(progress);
        }

        internal void RaiseOverallProgress(PatchProgress progress)
        {
            OnOverallProgressChanged?.Invoke(progress);
        }

        internal void RaiseFinish()
        {
            OnFinish?.Invoke();
        }
    }
}

namespace SimplePatchToolSecurity
{
    /// <summary>
    /// Checks a downloaded XML text; it may replace the text that is then read.
    /// </summary>
    public delegate bool XMLVerifier(ref string xml);

    public static class XMLSigner
    {
        /// <summary>
        /// True when the XML carries one enveloped XML-DSig signature over the whole document
        /// (reference URI "") that the RSA public key (.NET RSA XML, &lt;RSAKeyValue&gt;) verifies;
        /// false on any error.
        /// </summary>
        public static bool VerifyXMLContents(string xml, string rsaKey)
        {
            try
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.LoadXml(xml);
                XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count != 1)
                {
                    return false;
                }
                var signed = new SignedXml(document);
                signed.LoadXml((XmlElement)signatures[0]);
                if (signed.SignedInfo.References.Count != 1 || ((Reference)signed.SignedInfo.References[0]).Uri != "")
                {
                    return false;
                }
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(rsaKey);
                    return signed.CheckSignature(rsa);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
