/*
 * Carries only the device address, sent through the OnRecordedDataDone events.
 */
using System;

public class RecordDataDoneEventArgs : EventArgs
{
    public string address;

    public RecordDataDoneEventArgs(string address)
    {
        this.address = address;
    }

}
