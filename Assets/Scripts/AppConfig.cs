using System.Collections.Generic;

/// <summary>
/// What the app keeps for the session: the enterprise login, the download permissions, the last
/// and current subject, and the sensors the server refused.
/// </summary>
public class AppConfig : SingletonWithMono<AppConfig>
{
    public string CsvFolderPath { get; set; }

    public string BSN { get; set; }

    public string MID { get; set; }

    public bool DownloadCsvPermission { get; set; }

    public bool DownloadPdfPermission { get; set; }

    public string LastSubjectAccount { get; set; }

    public string LastSubjectId { get; set; }

    public string CurrentSubjectId { get; set; }

    public HashSet<string> UnauthorizedSensors { get; } = new HashSet<string>();
}
