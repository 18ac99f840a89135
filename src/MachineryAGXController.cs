/*
 * Base for machine controllers run by Unity's Start and FixedUpdate. Start has the subclass look
 * up its constraints and then reset them. While _init is true, each FixedUpdate either drives
 * target speeds or locks the joints. The helpers switch a constraint's target-speed and lock
 * controllers against each other and read the joint's position.
 */
using AGXUnity;
using UnityEngine;
using VehicleDynamics.ComponentBasedModel;

namespace VehicleDynamics.AGX
{
    public abstract class MachineryAGXController : MonoBehaviour, IVehicleComponent
    {
        [SerializeField] protected bool isTestScene;
        [SerializeField] protected bool controllerEnabled = true;
        [SerializeField] protected bool engineOn = true;
        [SerializeField] protected float RPMmod = 1f;

        /// <summary>
        /// FixedUpdate does nothing while this is false, and nothing in this class sets it.
        /// </summary>
        protected bool _init;

        #region Unity
        public virtual void InjectDependencies(IContainer container)
        {
        }

        protected virtual void Start()
        {
            InitializeConstraintsReferences();
            ControllerConstraintsReset();
        }

        protected virtual void FixedUpdate()
        {
            if (!_init)
            {
                return;
            }
            // The return keeps an enabled controller from also reaching the lock branch.
            if (controllerEnabled)
            {
                SetConstraintsSpeed();
                return;
            }
            // in a test scene the controller's Update drives the constraints from the sliders
            if (!isTestScene)
            {
                LockConstraints();
            }
        }
        #endregion

        #region Protected API
        protected abstract void InitializeConstraintsReferences();
        protected abstract void LockConstraints();
        protected abstract void SetConstraintsSpeed();
        protected abstract void ControllerConstraintsReset();

        protected TargetSpeedController GetTargetSpeedController(Constraint constraint)
        {
            return constraint.GetController<TargetSpeedController>();
        }

        protected LockController GetLockController(Constraint constraint)
        {
            return constraint.GetController<LockController>();
        }

        /// <summary>
        /// The as cast gives null when Native is not a Prismatic, and likewise for a Hinge below.
        /// </summary>
        protected agx.Prismatic InitializeNativePrismatic(Constraint constraint)
        {
            return constraint.Native as agx.Prismatic;
        }

        protected agx.Hinge InitializeNativeHinge(Constraint constraint)
        {
            return constraint.Native as agx.Hinge;
        }

        /// <summary>
        /// An exact comparison, so any nonzero lever value, however small, counts.
        /// </summary>
        protected bool HasValue(float value)
        {
            return value != 0f;
        }

        /// <summary>
        /// Speed is the product of the three factors; for example, value 1, mod 0.5 and rpmMod 0.5
        /// give 0.25.
        /// </summary>
        protected void SetPrismaticSpeed(agx.Prismatic native, TargetSpeedController speedController, float value, float mod, float rpmMod)
        {
            speedController.Enable = true;
            speedController.Speed = value * mod * rpmMod;
        }

        protected void SetHingeSpeed(agx.Hinge native, TargetSpeedController speedController, float value, float mod, float rpmMod)
        {
            speedController.Enable = true;
            speedController.Speed = value * mod * rpmMod;
        }

        /// <summary>
        /// Target speed goes off and the lock takes the joint's current position before it is
        /// enabled, so the joint is held where it stands now.
        /// </summary>
        protected void LockConstraint(Constraint constraint, TargetSpeedController speedController, LockController lockController)
        {
            speedController.Enable = false;
            lockController.Position = constraint.GetCurrentAngle();
            lockController.Enable = true;
        }

        /// <summary>
        /// This leaves the lock off and the joint held by a zero target speed, so no position is
        /// recorded.
        /// </summary>
        protected void ResetConstraint(Constraint constraint, TargetSpeedController speedController, LockController lockController)
        {
            lockController.Enable = false;
            speedController.Enable = true;
            speedController.Speed = 0f;
        }

        protected float GetHingeDegrees(Constraint constraint)
        {
            return constraint.GetCurrentAngle() * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Both ends are inclusive, and the range is read whether or not the range controller is
        /// enabled. For example, -0.8 rad is out of -0.75..1.25.
        /// </summary>
        protected bool IsConstraintInRange(Constraint constraint, RangeController rangeController)
        {
            float current = constraint.GetCurrentAngle();
            return rangeController.Range.Min <= current && current <= rangeController.Range.Max;
        }
        #endregion
    }
}
