/*
 * Names three cases of points at infinity: none, one or two.
 */
namespace LocationSetter
{
    public enum PointsInInfinity
    {
        none,
        one,
        two
    };
}
