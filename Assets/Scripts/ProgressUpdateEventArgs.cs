/*
 * Progress for one device address, given as a current count out of a total.
 */
using System;

public class ProgressUpdateEventArgs : EventArgs
{
    public string address;
    public int total;
    public int current;

    public ProgressUpdateEventArgs(string address, int total, int current)
    {
        this.address = address;
        this.total = total;
        this.current = current;
    }
}
