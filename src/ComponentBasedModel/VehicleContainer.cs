/*
 * Stores the given components and passes itself to InjectDependencies of each one that implements
 * IVehicleComponent. Because _components is set first, components can already look each other up
 * during injection. A lookup gives the first component of type T, or default if there is none.
 */
using System.Linq;

namespace VehicleDynamics.ComponentBasedModel
{
    public class VehicleContainer : IContainer
    {
        private readonly object[] _components;

        public VehicleContainer(params object[] components)
        {
            _components = components;
            foreach (IVehicleComponent component in components.OfType<IVehicleComponent>())
            {
                component.InjectDependencies(this);
            }
        }

        public T GetVehicleComponent<T>()
        {
            return _components.OfType<T>().FirstOrDefault();
        }
    }
}
