namespace VehicleDynamics.ComponentBasedModel
{
    // The operator's hydraulic lock lever.
    public class HydraulicLock : IHydraulicLock
    {
        /// <summary>
        /// The setter exists so the scene can change the lock every frame.
        /// </summary>
        public bool IsLocked { get; set; }
    }
}
