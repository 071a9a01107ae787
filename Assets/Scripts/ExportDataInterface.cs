/// <summary>
/// Export data interfaces: None, or a USB or Bluetooth link.
/// </summary>
public enum ExportDataInterface
{
    None,
    Usb,
    Bluetooth,
}
