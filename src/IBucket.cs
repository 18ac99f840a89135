/*
 * Declares an interface with no members, usable only as a type.
 */
namespace VehicleDynamics.AGX
{
    public interface IBucket
    {
    }
}
