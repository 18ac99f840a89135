/*
 * Declares a read-only IsLocked flag for components to query.
 */
namespace VehicleDynamics.ComponentBasedModel
{
    public interface IHydraulicLock
    {
        bool IsLocked { get; }
    }
}
