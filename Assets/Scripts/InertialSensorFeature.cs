/// <summary>
/// An immutable set of eight capability flags, fixed in constructor parameter order when it is
/// created. Each adapter builds one in its constructor, and callers read it through
/// GetInertialSensorFeature. ALDAManager passes false for all eight, so none of its optional
/// features are reported.
/// </summary>
public class InertialSensorFeature
{
    public bool HasBatteryLevel { get; }

    public bool HasBlink { get; }

    public bool HasInternalStorage { get; }

    public bool HasSynchronization { get; }

    public bool HasHeadingReset { get; }

    public bool HasRecordMode { get; }

    public bool HasFirmwareUpdateMode { get; }

    public bool HasFactoryReset { get; }

    public InertialSensorFeature(bool hasBatteryLevel,
        bool hasBlink,
        bool hasInternalStorage,
        bool hasSynchronization,
        bool hasHeadingReset,
        bool hasRecordMode,
        bool hasFirmwareUpdateMode,
        bool hasFactoryReset)
    {
        HasBatteryLevel = hasBatteryLevel;
        HasBlink = hasBlink;
        HasInternalStorage = hasInternalStorage;
        HasSynchronization = hasSynchronization;
        HasHeadingReset = hasHeadingReset;
        HasRecordMode = hasRecordMode;
        HasFirmwareUpdateMode = hasFirmwareUpdateMode;
        HasFactoryReset = hasFactoryReset;
    }
}
