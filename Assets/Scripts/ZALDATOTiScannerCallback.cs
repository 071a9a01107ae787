using System.Collections.Generic;

/// <summary>
/// The C# side of the MOTi scanner callback: MOTiScannerCallback hands each scan result on to it.
/// </summary>
public interface ZALDATOTiScannerCallback
{
    void OnMOTiDeviceScanned(List<MOTiDevice> results);
}
