/*
 * Declares a lookup of one vehicle component by its type.
 */
namespace VehicleDynamics.ComponentBasedModel
{
    public interface IContainer
    {
        T GetVehicleComponent<T>();
    }
}
