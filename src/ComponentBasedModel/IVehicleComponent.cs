/*
 * Declares the hook that hands a component its container for lookups.
 */
namespace VehicleDynamics.ComponentBasedModel
{
    public interface IVehicleComponent
    {
        void InjectDependencies(IContainer container);
    }
}
