// Stand-in for AGXUnity's constraints and controllers: they hold what is set on them, and nothing moves by itself.
using System.Linq;
using UnityEngine;

namespace AGXUnity
{
    public struct RangeReal
    {
        public float Min;
        public float Max;

        public RangeReal(float min, float max)
        {
            Min = min;
            Max = max;
        }
    }

    public class TargetSpeedController : MonoBehaviour
    {
        public bool Enable { get; set; }
        public float Speed { get; set; }
    }

    public class LockController : MonoBehaviour
    {
        public bool Enable { get; set; }
        public float Position { get; set; }
    }

    public class RangeController : MonoBehaviour
    {
        public bool Enable { get; set; }
        public RangeReal Range { get; set; }
    }

    public class Constraint : MonoBehaviour
    {
        private readonly MonoBehaviour[] _controllers;

        public object Native { get; }

        // Where the joint stands (radians for a hinge, metres for a prismatic), set by whoever plays the physics.
        public float CurrentAngle { get; set; }

        public Constraint(object native, RangeReal range)
        {
            Native = native;
            _controllers = new MonoBehaviour[] { new TargetSpeedController(), new LockController(), new RangeController { Range = range } };
        }

        public T GetController<T>()
        {
            return _controllers.OfType<T>().First();
        }

        /// <summary>
        /// Returns only what was last set, whereas AGXUnity reads the angle from the solver.
        /// </summary>
        public float GetCurrentAngle()
        {
            return CurrentAngle;
        }
    }
}
