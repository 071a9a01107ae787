/*
 * Orientation angles scaled to ±180, with pitch and yaw sign-flipped from the stored values.
 */
namespace ZALDATO.Bike
{
    public class Rotations : InertialData
    {
        public double Roll => values[0];
        public double Pitch => values[1] * -1;
        public double Yaw => values[2] * -1;

        public Rotations(double fullscale) : base(fullscale)
        {
            non_invert = new bool[] { true, true, true };
        }
    }
}
