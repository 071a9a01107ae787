/*
 * Holds four roll and pitch angle limits, set through the constructor; nothing in it checks
 * readings against them.
 */
namespace ZALDATO.Bike
{
    public class Threshold
    {
        public double MaxRollToLeft
        {
            get;
            set;
        }
        public double MaxRollToRight
        {
            get;
            set;
        }
        public double MaxPitchToForward
        {
            get;
            set;
        }
        public double MaxPitchToRearward
        {
            get;
            set;
        }
        public Threshold(double forward, double rearward, double right, double left)
        {
            MaxPitchToForward = forward;
            MaxPitchToRearward = rearward;
            MaxRollToLeft = left;
            MaxRollToRight = right;
        }
        /// <summary>
        /// Defaults are forward 15, rearward -15, right 15 and left -15, following the
        /// constructor's parameter order.
        /// </summary>
        public Threshold() : this(15,-15,15,-15) { }
    }
}
