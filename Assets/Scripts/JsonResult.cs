/*
 * Response envelopes for Newtonsoft.Json. Each class adds one payload, under its own JSON key, to
 * the success code and message that every reply shares through BaseStatusMessage.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class BaseStatusMessage
{
    [JsonProperty("success")]
    public int Success { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
}

public class EnterpriseLoginMessage : BaseStatusMessage
{
    [JsonProperty("enterpriseLoginResult")]
    public EnterpriseLoginResult EnterpriseLoginResult { get; set; }
}

public class SubjectLoginMessage : BaseStatusMessage
{
    [JsonProperty("subjectResult")]
    public SubjectLoginResult SubjectLoginResult { get; set; }
}

public class SubjectSummaryResultMessage : BaseStatusMessage
{
    [JsonProperty("subjectSummaryResult")]
    public List<SubjectSummaryResult> SubjectSummaryResult { get; set; }
}

public class HistoryResultMessage : BaseStatusMessage
{
    [JsonProperty("historyDataResult")]
    public List<HistoryResult> HistoryResult { get; set; }
}

/// <summary>
/// The key reads as singular, but the value must be a JSON array of objects with fileName and url.
/// </summary>
public class DownloadUrlResultMessage : BaseStatusMessage
{
    [JsonProperty("downloadUrl")]
    public List<DownloadUrlResult> DownloadUrlResult { get; set; }
}

/// <summary>
/// Takes a list of trial results, whereas SingleTrialResultMessage below takes a single object
/// under "singleTrialResult".
/// </summary>
public class SingleSessionResultMessage : BaseStatusMessage
{
    [JsonProperty("singleSessionResult")]
    public List<SingleTrialResult> SingleTrialTestResults { get; set; }
}

public class SingleTrialResultMessage : BaseStatusMessage
{
    [JsonProperty("singleTrialResult")]
    public SingleTrialResult SingleTrialTestResult { get; set; }
}
