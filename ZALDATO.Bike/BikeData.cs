/*
 * Converts three signed 16-bit sensor readings into scaled doubles and exposes them as named axes.
 * InertialData holds raw counts, per-axis offsets and results. Assigning RawsInShort copies the
 * counts in and at once recomputes each value as (raw − offset) × FullScale ÷ 32767, with an
 * optional sign flip. Subclasses only choose the full scale and remap or negate axes.
 */
using System;

namespace ZALDATO.Bike
{
    public class Accelerations : InertialData
    {
        /// <summary>
        /// X is read from index 2 negated, Y from index 1 negated, and Z from index 0 as stored.
        /// </summary>
        public double Ax => values[2] * -1;
        public double Ay => values[1] * -1;
        public double Az => values[0];

        public Accelerations(double fullscale) : base(fullscale)
        {
            non_invert = new bool[] { true, true, true };
        }
    }

    public class AngularVelocities : InertialData
    {
        public double Wx => values[0];
        public double Wy => values[1] * -1;
        public double Wz => values[2] * -1;

        public AngularVelocities(double fullscale) : base(fullscale)
        {
            non_invert = new bool[] { true, true, true };
        }
    }

    public abstract class InertialData
    {
        #region Fields
        const int dataLength = 3;
        short[] raws = new short[dataLength];
        short[] offsets = new short[dataLength];
        protected double[] values = new double[dataLength];
        protected bool[] non_invert = new bool[] { true, true, true };
        #endregion
        #region Properties
        public double FullScale { get; set; }
        public short[] RawsInShort
        {
            get => raws;
            set
            {
                // Copies 6 bytes, so value must hold at least three shorts or BlockCopy throws.
                Buffer.BlockCopy(value, 0, raws, 0, raws.Length * 2);

                for (int i = 0; i < dataLength; i++)
                {
                    // With FullScale 2, raw 16384 and offset 0 give 16384 × 2 ÷ 32767 ≈ 1.00003.
                    var translated = (raws[i] - offsets[i]) * FullScale / short.MaxValue;
                    values[i] = non_invert[i] ? translated : -translated;
                }
            }
        }
        public short[] OffsetsInShort
        {
            get => offsets;
            // Setting offsets alone leaves values unchanged until RawsInShort is assigned again.
            set => Buffer.BlockCopy(value, 0, offsets, 0, offsets.Length * 2);
        }
        #endregion  Properties
        public InertialData(short[] raw, short[] offset, double fullscale)
        {
            // Offsets and FullScale are set before the raws because the RawsInShort setter uses
            // both immediately.
            OffsetsInShort = offset;
            FullScale = fullscale;
            RawsInShort = raw;
        }
        public InertialData(double fullscale) : this(new short[dataLength], new short[dataLength], fullscale) { }
        public InertialData() : this(1) { }
    }
}
