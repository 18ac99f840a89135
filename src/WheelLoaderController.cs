/*
 * Drives a wheel loader's boom and bucket joints through AGX constraint controllers, turning
 * normalized speed commands into joint speeds or locks. InitializeConstraintsReferences caches
 * each joint's speed, lock and range controllers and native joint and sets _init; the other
 * members dereference these, so it must run first. SetConstraintsSpeed then, unless the hydraulic
 * lock is engaged, either drives each joint through SetBoom/SetBucket or locks it. Floating mode
 * frees the boom by disabling all its controllers. Joint angles are read from the hinges with the
 * sign flipped and feed the unloading checks and the bucket range curves.
 */
using AGXUnity;
using UnityEngine;
using VehicleDynamics.ComponentBasedModel;

namespace VehicleDynamics.AGX
{
    public class WheelLoaderController : MachineryAGXController, IWheelLoaderAGX, IBucket
    {   
        /// <summary>
        /// Set true in Start; when false, SetBoomSpeed and SetBucketSpeed never drive a joint and
        /// fall through to float or lock.
        /// </summary>
        public bool WheelLoaderModeEnbled { get; set; }

        /// <summary>
        /// Read by SetBoomSpeed and SetBucketSpeed each time SetConstraintsSpeed runs; a command is
        /// applied only when HasValue accepts it.
        /// </summary>
        public float NormalizedBoomSpeedCmd { get; set; }
        public float NormalizedBucketSpeedCmd { get; set; }

        /// <summary>
        /// When true, a boom with no accepted command is left free instead of locked.
        /// </summary>
        public bool FloatingMode { get; set; }
        public bool InputsBlocked { get; set; }

        //serialized fields
        [Range(-1f, 1f)] [SerializeField] private float _boom;
        /// <summary>
        /// Inspector sliders that Update applies directly, only in a test scene and only while
        /// controllerEnabled is false.
        /// </summary>
        [Range(-1f, 1f)] [SerializeField] private float _bucket;
        [Range(-1f, 1f)] [SerializeField] private float _drive;
        [Range(-1f, 1f)] [SerializeField] private float _steer;

        /// <summary>
        /// Scale factor handed to SetPrismaticSpeed/SetHingeSpeed together with RPMmod when the
        /// joint is driven.
        /// </summary>
        [SerializeField] private float boomMod = 0.8f;
        [SerializeField] private float bucketMod = 0.8f;
        [SerializeField] private float driveMod = 0.8f;
        [Range(0f, 3f)] [SerializeField] private float steerMod = 0.8f;

        /// <summary>
        /// The boom's controllers and native joint come from BoomPrismatic; BucketPrismatic is only
        /// null-checked, and the bucket's controllers come from _bucketHinge.
        /// </summary>
        [SerializeField] private Constraint BoomPrismatic;
        [SerializeField] private Constraint BucketPrismatic;
        [SerializeField] private Constraint _boomHinge;
        [SerializeField] private Constraint _bucketHinge;

        //controller components
        private RangeController _boomRangeController;
        private TargetSpeedController _boomSpeedController;
        private TargetSpeedController _bucketSpeedController;
        private TargetSpeedController _steerSpeedController;
        private RangeController _bucketRangeController;
        private LockController _bucketLockController;
        private LockController _boomLockController;

        private agx.Prismatic _boomNativePrismatic;
        private agx.Prismatic _bucketNativePrismatic;
        private agx.Hinge _bucketNativeHinge;

        //public bool
        public bool IsBoomActive { get { return _boomActive; } }
        public bool IsBucketActive { get { return _bucketActive; } }

        //private values to detect if constraints are active
        private bool _boomActive;
        /// <summary>
        /// Set true by SetBoom/SetBucket and false by LockBoom/LockBucket.
        /// </summary>
        private bool _bucketActive;
        
        //floating
        [Header("Floating")]
        private float kickoutBoomSpeed = 0.35f;
        private float kickoutBucketSpeed = 0.35f;

        //external injections
        private IHydraulicLock _hydraulicLock;

        [SerializeField] private float rangeTest;
        /// <summary>
        /// Evaluated by SetBucketRange at the current BoomValue to give the bucket's range limits.
        /// </summary>
        [SerializeField] private AnimationCurve bucketMinRangeCurve;
        [SerializeField] private AnimationCurve bucketMaxRangeCurve;

        [SerializeField] private AnimationCurve bucketMinValueCurve;
        [SerializeField] private AnimationCurve bucketMaxValueCurve;
        [SerializeField] private float _boomMinValue;
        [SerializeField] private float _boomMaxValue;

        /// <summary>
        /// Degree thresholds compared with BoomValue and BucketValue. For example, bucket -40 and
        /// boom 80 give an unloading position (-40 &gt; -50, 80 &gt; 75); bucket -70 and boom 80
        /// count as unloading (-70 &lt; -65).
        /// </summary>
        [SerializeField] public float MinThresholdInLoadingForBucket = -65;
        [SerializeField] private float MinThresholdUnloadingPositionForBucket = -50;
        [SerializeField] private float MinThresholdUnloadingPositionForBoom = 75;

        public bool IsUnloadingPosition
        {
            get { return BucketValue > MinThresholdUnloadingPositionForBucket && BoomValue > MinThresholdUnloadingPositionForBoom; }
        }

        public bool IsUnloading
        {
            get { return BucketValue < MinThresholdInLoadingForBucket && BoomValue > MinThresholdUnloadingPositionForBoom; }
        }

        public float BoomValue
        {
            // Negated _boomHinge angle in degrees, or 0 when BoomPrismatic is unassigned.
            get
            {
                if (BoomPrismatic != null)
                {
                    return -GetHingeDegrees(_boomHinge);
                }

                return 0;
            }
        }
        public float BucketValue
        {
            get
            {
                if (BucketPrismatic != null)
                {
                    return -GetHingeDegrees(_bucketHinge);
                }

                return 0;
            }
        }

        #region Unity
        /// <summary>
        /// IsHydraulicLocked dereferences _hydraulicLock, so injection must happen before
        /// SetConstraintsSpeed runs.
        /// </summary>
        public override void InjectDependencies(IContainer container)
        {
            base.InjectDependencies(container);
            _hydraulicLock = container.GetVehicleComponent<IHydraulicLock>();
        }

        protected override void Start()
        {
          base.Start();
          WheelLoaderModeEnbled = true;
        }

        /// <summary>
        /// Skips everything until constraint references are initialized.
        /// </summary>
        private void Update()
        {
            if (!_init)
            {
                return;
            }
            if (!isTestScene)
            {
                return;
            }

            if(!controllerEnabled)
            {
                if (BoomPrismatic)
                {
                    SetBoom(_boom);
                }

                if (BucketPrismatic)
                {
                    SetBucket(_bucket);
                }
            }
        }
        #endregion

        #region Public API

        public bool IsHydraulicLocked()
        {
            return _hydraulicLock.IsLocked;
        }

        /// <summary>
        /// The lock controller is switched off first so the speed controller can move the joint.
        /// </summary>
        public void SetBoom(float value)
        {
            _boomLockController.Enable = false;

            SetPrismaticSpeed(_boomNativePrismatic, _boomSpeedController, value, boomMod, RPMmod);
            _boomActive = true;
        }

        public void SetBucket(float value)
        {
            _bucketLockController.Enable = false;

            SetHingeSpeed(_bucketNativeHinge, _bucketSpeedController, value, bucketMod, RPMmod);
            _bucketActive = true;
        }
        #endregion

        #region Protected API
        /// <summary>
        /// Each block runs only when its prismatic is assigned; otherwise that joint's controllers
        /// stay null.
        /// </summary>
        protected override void InitializeConstraintsReferences()
        {
            if(BoomPrismatic)
            {
                _boomSpeedController = GetTargetSpeedController(BoomPrismatic);
                _boomLockController = GetLockController(BoomPrismatic);
                _boomNativePrismatic = InitializeNativePrismatic(BoomPrismatic);
                _boomRangeController = BoomPrismatic.GetController<RangeController>();
            }

            if(BucketPrismatic)
            {
                _bucketSpeedController = GetTargetSpeedController(_bucketHinge);
                _bucketLockController = GetLockController(_bucketHinge);
                _bucketNativeHinge = InitializeNativeHinge(_bucketHinge);
                _bucketRangeController = _bucketHinge.GetController<RangeController>();
            }

            _init = true;
        }
        
        protected override void LockConstraints()
        {
            LockBoom();
            LockBucket();
        }

        /// <summary>
        /// While hydraulically locked this returns without setting speeds or locking, so each joint
        /// keeps its previous controller state.
        /// </summary>
        protected override void SetConstraintsSpeed()
        {
            if(IsHydraulicLocked())
            {
                return;
            }
           
            SetBoomSpeed();
            SetBucketSpeed();
        }
        protected override void ControllerConstraintsReset()
        {
            ResetConstraint(BoomPrismatic, _boomSpeedController, _boomLockController);
            ResetConstraint(_bucketHinge, _bucketSpeedController, _bucketLockController);
        }
        #endregion

        #region Private API

        /// <summary>
        /// A command is applied only if it does not push against a range limit. Example: range max
        /// 60, angle 62, command 0.5 counts as at max and falls through; command -0.5 at the same
        /// angle is applied.
        /// </summary>
        private void SetBoomSpeed()
        {
            if (WheelLoaderModeEnbled && engineOn && HasValue(NormalizedBoomSpeedCmd))
            {
                if (!IsConstraintOnMaxRange(BoomPrismatic, NormalizedBoomSpeedCmd, _boomRangeController) &&
                    !IsConstraintOnMinRange(BoomPrismatic, NormalizedBoomSpeedCmd, _boomRangeController))
                {
                    SetBoom(NormalizedBoomSpeedCmd);
                    return;
                }
            }
            // Floating takes precedence over locking when no command is applied.
            if (FloatingMode)
            {
                BoomPrismaticForceDisable();
                return;
            }
            LockBoom();
        }

        /// <summary>
        /// Unlike the boom, the bucket command is not checked against range limits here.
        /// </summary>
        private void SetBucketSpeed()
        {
            if (WheelLoaderModeEnbled && engineOn && HasValue(NormalizedBucketSpeedCmd))
            { 
                SetBucket(NormalizedBucketSpeedCmd);
                return;
            }

            LockBucket();
        }

        private void LockBoom()
        {
            // Already locked: returning avoids re-locking the joint on every call.
            if (_boomLockController.Enable)
            {
                return;
            }
            // The component flag (lowercase enabled) may have been cleared by
            // BoomPrismaticForceDisable and must be on for the lock to act.
            if (!_boomLockController.enabled)
            {
                _boomLockController.enabled = true;
            }
            LockConstraint(BoomPrismatic, _boomSpeedController, _boomLockController);
            _boomActive = false;
        }


        private void LockBucket()
        {
            if (_bucketLockController.Enable)
            {
                return;
            }
            if (!_bucketLockController.enabled)
            {
                _bucketLockController.enabled = true;
            }
            LockConstraint(_bucketHinge, _bucketSpeedController, _bucketLockController);
            _bucketActive = false;
        }

        public bool IsFloatingModeEnabled()
        {
            return FloatingMode;
        }

        /// <summary>
        /// No-op when the value is unchanged. Turning floating off re-enables the range and speed
        /// controllers at zero speed; the lock controller stays off until the next LockBoom.
        /// </summary>
        public void FloatingModeEnabled(bool value)
        {
            if (FloatingMode == value)
            {
                return;
            }
            FloatingMode = value;
            if (FloatingMode)
            {
                BoomPrismaticForceDisable();
                return;
            }
            BoomPrismaticForceEnable();
        }

        /// <summary>
        /// Speed is set to 0 so the boom does not resume a stale speed when re-enabled.
        /// </summary>
        private void BoomPrismaticForceEnable()
        {
            _boomRangeController.Enable = true;
            _boomSpeedController.Enable = true;
            _boomSpeedController.Speed = 0;
        }

        /// <summary>
        /// Zeroes the speed and disables the boom's range, speed and lock controllers, including
        /// the lock component itself, so none of them drives or holds the boom.
        /// </summary>
        private void BoomPrismaticForceDisable()
        {
            _boomSpeedController.Speed = 0;
            _boomRangeController.Enable = false;
            _boomSpeedController.Enable = false;
            _boomLockController.Enable = false;
            if (_boomLockController.enabled)
            {
                _boomLockController.enabled = false;
            }
        }

        public float GetNormalizedCurrentSteer()
        {
            return 0f;
        }

        #endregion

        /// <summary>
        /// Bucket limits depend on boom angle: with BoomValue 30 the range becomes
        /// [bucketMinRangeCurve(30), bucketMaxRangeCurve(30)].
        /// </summary>
        public void SetBucketRange()
        {
            _bucketRangeController.Range = new RangeReal(bucketMinRangeCurve.Evaluate(BoomValue), bucketMaxRangeCurve.Evaluate(BoomValue));
        }

        public bool IsBoomInRange()
        {
            return IsConstraintInRange(BoomPrismatic, _boomRangeController);
        }

        public bool IsBucketInRange()
        {
            return IsConstraintInRange(_bucketHinge, _bucketRangeController);
        }

        private bool IsConstraintOnMaxRange(Constraint constraint, float input, RangeController rangeController)
        {
            // True only when the angle is at or beyond the max and the input pushes further in the
            // positive direction.
            return rangeController.Range.Max <= constraint.GetCurrentAngle() && input > 0;
        }

        private bool IsConstraintOnMinRange(Constraint constraint, float input, RangeController rangeController)
        {
            // Mirror of the max check: angle at or below the min while the input is negative.
            return rangeController.Range.Min >= constraint.GetCurrentAngle() && input < 0;
        }
    }
}
