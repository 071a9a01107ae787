/*
 * Maps server JSON payloads onto C# types for Newtonsoft.Json: logins, subject and history
 * summaries, download links, and a cycling trial. The trial nests per-segment stability, power,
 * sway angles, trajectories, a custom baseline and fitting recommendations. Most metrics arrive as
 * strings, while trajectory points are doubles and baseline values are nullable doubles. A
 * StringEnumConverter subclass lets an empty enum string deserialize to a default member.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

/// <summary>
/// An empty string or a null maps to the first entry of Enum.GetValues instead of failing; any other value
/// goes through the normal string-to-enum conversion.
/// </summary>
public class String2EnumWithEmptyConverter : Newtonsoft.Json.Converters.StringEnumConverter
{
    /// <summary>
    /// reader.Value is null for a JSON null token, so null and "" both take the fallback. A number
    /// token such as 2 becomes "2" and goes to the base conversion.
    /// </summary>
    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (string.IsNullOrEmpty(reader.Value?.ToString()))
        {
            // objectType must be the enum type itself, because Enum.GetValues throws for any other
            // type, including a nullable enum. GetValue(0) throws for an enum with no members.
            // Values are sorted by unsigned magnitude, so this returns the smallest member.
            return System.Enum.GetValues(objectType).GetValue(0);
        }
        return base.ReadJson(reader, objectType, existingValue, serializer);
    }
}

public class EnterpriseLoginResult
{
    [JsonProperty("bsn")]
    public string BSN { get; set; }

    [JsonProperty("mid")]
    public string MID { get; set; }

    [JsonProperty("downloadCsvPermission")]
    public bool DownloadCsvPermission { get; set; }

    [JsonProperty("downloadPdfPermission")]
    public bool DownloadPdfPermission { get; set; }
}

public class SubjectLoginResult
{
    [JsonProperty("subjectId")]
    public string SubjectId { get; set; }

    [JsonProperty("subjectName")]
    public string SubjectName { get; set; }
}

/// <summary>
/// LastActivityTime stays a string, so no date parsing happens during deserialization.
/// </summary>
public class SubjectSummaryResult
{
    [JsonProperty("subjectId")]
    public string SubjectId { get; set; }

    [JsonProperty("subjectName")]
    public string SubjectName { get; set; }

    [JsonProperty("subjectAccount")]
    public string SubjectAccount { get; set; }

    [JsonProperty("lastActivityTime")]
    public string LastActivityTime { get; set; }

    [JsonProperty("activityCount")]
    public int ActivityCount { get; set; }
}

public class HistoryResult
{
    [JsonProperty("activityId")]
    public string ActivityId { get; set; }

    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("trialCount")]
    public int TrialCount { get; set; }
}

public class DownloadUrlResult
{
    [JsonProperty("fileName")]
    public string FileName { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }
}

/// <summary>
/// The trial sits under a "cycling" key, so the JSON nests the result one object deeper.
/// </summary>
public class SingleTrialResult
{
    [JsonProperty("cycling")]
    public CyclingResult CyclingResult { get; set; }
}


/// <summary>
/// A key missing from the JSON leaves its property null or zero. Only the CustomBaseLine
/// constructor fills in defaults.
/// </summary>
public class CyclingResult
{
    [JsonProperty("activityId")]
    public string ActivityId { get; set; }

    [JsonProperty("trial")]
    public int Trial { get; set; }

    [JsonProperty("trialName")]
    public string TrialName { get; set; }

    [JsonProperty("errorCode")]
    public string ErrorCode { get; set; }

    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("stability")]
    public Markerset Stability { get; set; }

    [JsonProperty("powerBalance")]
    public PowerBalance PowerBalance { get; set; }

    [JsonProperty("swayAngle")]
    public Angle SwayAngle { get; set; }

    [JsonProperty("trajectory")]
    public Trajectory Trajectory { get; set; }

    /// <summary>
    /// When present, this object is built through its constructor first. A side whose key is
    /// missing stays an empty point, while an explicit null replaces it with null.
    /// </summary>
    [JsonProperty("customBaseLine")]
    public CustomBaseLIne CustomBaseLine { get; set; }

    [JsonProperty("recommendation")]
    public CyclingRecommendation Recommendation { get; set; }
}

/// <summary>
/// Power split per shank, with four phase values per side, all as strings.
/// </summary>
public class PowerBalance
{
    [JsonProperty("rightShank")]
    public CyclingPowerPhase RightShank { get; set; }

    [JsonProperty("leftShank")]
    public CyclingPowerPhase LeftShank { get; set; }
}

public class CyclingPowerPhase
{
    [JsonProperty("phase1")]
    public string Phase1 { get; set; }

    [JsonProperty("phase2")]
    public string Phase2 { get; set; }

    [JsonProperty("phase3")]
    public string Phase3 { get; set; }

    [JsonProperty("phase4")]
    public string Phase4 { get; set; }
}

/// <summary>
/// Sway angles for both shanks and the pelvis, each holding average, maximum and minimum as
/// strings.
/// </summary>
public class Angle
{
    [JsonProperty("rightShank")]
    public AngleVariables RightShank { get; set; }

    [JsonProperty("leftShank")]
    public AngleVariables LeftShank { get; set; }

    [JsonProperty("pelvic")]
    public AngleVariables Pelvic { get; set; }
}

public class AngleVariables
{
    [JsonProperty("averageAngle")]
    public string AverageAngle { get; set; }

    [JsonProperty("maxAngle")]
    public string MaxAngle { get; set; }

    [JsonProperty("minAngle")]
    public string MinAngle { get; set; }
}

/// <summary>
/// Each segment maps to a list of x/y points. A missing key leaves its list null rather than empty.
/// </summary>
public class Trajectory
{
    [JsonProperty("rightShank")]
    public List<TrajectoryPoints> RightShank { get; set; }

    [JsonProperty("leftShank")]
    public List<TrajectoryPoints> LeftShank { get; set; }

    [JsonProperty("pelvic")]
    public List<TrajectoryPoints> Pelvic { get; set; }
}

public class TrajectoryPoints
{
    [JsonProperty("x")]
    public double X { get; set; }

    [JsonProperty("y")]
    public double Y { get; set; }
}

public class Markerset
{
    [JsonProperty("rightShank")]
    public string RightShank { get; set; }

    [JsonProperty("leftShank")]
    public string LeftShank { get; set; }

    [JsonProperty("pelvic")]
    public string Pelvic { get; set; }
}

/// <summary>
/// Holds baseline points for both shanks, created empty on construction so both sides exist before
/// any values are set.
/// </summary>
public class CustomBaseLIne
{
    public CustomBaseLIne()
    {
        InitPoint();
    }

    /// <summary>
    /// Replaces both sides with new points whose four values are null, discarding earlier values.
    /// After this, HasPoint returns false for each side.
    /// </summary>
    public void InitPoint()
    {
        this.RightShank = new CustomBaseLinePoint();
        this.LeftShank = new CustomBaseLinePoint();
    }

    /// <summary>
    /// True only when all four values are set, so a point with TdcRoll 1.5 and BdcPitch null gives
    /// false. It reads only its argument, and a null argument throws NullReferenceException, as a
    /// JSON null side would cause.
    /// </summary>
    public bool HasPoint(CustomBaseLinePoint customBaseLinePoint)
    {
        return customBaseLinePoint.TdcRoll != null && customBaseLinePoint.TdcPitch != null && customBaseLinePoint.BdcRoll != null && customBaseLinePoint.BdcPitch != null;
    }

    [JsonProperty("rightShank")]
    public CustomBaseLinePoint RightShank { get; set; }

    [JsonProperty("leftShank")]
    public CustomBaseLinePoint LeftShank { get; set; }
}

/// <summary>
/// Nullable, so a value the JSON omits or sends as null stays distinguishable from a real 0.
/// </summary>
public class CustomBaseLinePoint
{
    [JsonProperty("tdcRoll")]
    public double? TdcRoll { get; set; }

    [JsonProperty("tdcPitch")]
    public double? TdcPitch { get; set; }

    [JsonProperty("bdcRoll")]
    public double? BdcRoll { get; set; }

    [JsonProperty("bdcPitch")]
    public double? BdcPitch { get; set; }
}

/// <summary>
/// Single settings are strings, while per-side settings use SideResult with separate left and right
/// strings.
/// </summary>
public class CyclingRecommendation
{
    [JsonProperty("saddleHeight")]
    public string SaddleHeight { get; set; }

    [JsonProperty("saddleSetback")]
    public string SaddleSetback { get; set; }

    [JsonProperty("saddleTilt")]
    public string SaddleTilt { get; set; }

    [JsonProperty("cleatWedge")]
    public SideResult CleatWedge { get; set; }

    [JsonProperty("cleatShim")]
    public SideResult CleatShim { get; set; }

    [JsonProperty("qFactor")]
    public SideResult QFactor { get; set; }

    [JsonProperty("cleatPositionY")]
    public SideResult CleatPositionY { get; set; }

    [JsonProperty("cleatRotation")]
    public SideResult CleatRotation { get; set; }

    [JsonProperty("crankLength")]
    public string CrankLength { get; set; }

    [JsonProperty("insoles")]
    public string Insoles { get; set; }
}

public class SideResult
{
    [JsonProperty("left")]
    public string Left { get; set; }

    [JsonProperty("right")]
    public string Right { get; set; }
}
