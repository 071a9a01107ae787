/*
 * Carries the data passed with the sensor's update and close events.
 */
using System;

namespace ZALDATO.Bike
{
    public class InertialDataUpdateEventArg : EventArgs
    {
        /// <summary>
        /// These fields hold the sensor's reused objects, not copies, so the next frame on the same
        /// port overwrites what a handler sees.
        /// </summary>
        public Accelerations a;
        public AngularVelocities w;
        public Rotations r;
        public string mportName;

        public InertialDataUpdateEventArg(Accelerations a, AngularVelocities w, Rotations r, string portname)
        {
            this.a = a;
            this.w = w;
            this.r = r;
            this.mportName = portname;
        }
    }

    public class InertialSensorClosedEventArg : EventArgs
    {
        public bool IsClosed { get; private set; }
        public InertialSensorClosedEventArg(bool isClosed)
        {
            IsClosed = isClosed;
        }
    }
}
