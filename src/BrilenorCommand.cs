/*
 * A toy command pairs a motion type with an integer value; the subclass adds the low and high ends
 * of a stroke, 0 to 100, for position commands.
 */
namespace Brilenor.UnityKit
{
    public enum BrilenorCommandType
    {
        VIBTATE,
        VIBTATE1,
        VIBTATE2,
        VIBTATE3,
        ROTATE,
        PUMP,
        THRUSTRING,
        FINGERING,
        SUCTION,
        DEPTH,
        POSITION,
        OSCILLATE,
        EMPTY,
    }

    public class BrilenorCommand
    {
        public BrilenorCommandType type;
        public int value;
    }

    /// <summary>
    /// A position command with the stroke range, 0 to 100.
    /// </summary>
    public class BrilenorSolaceProCommand : BrilenorCommand
    {
        public int strokeLow;
        public int strokeHeight;
    }
}
