/*
 * Builds four joint constraints and a wheel loader controller, then writes them into the
 * controller's private fields by reflection. It then drives the controller one frame at a time
 * from lever commands and joint positions. The constructor finishes wiring before Start runs. Each
 * Frame sets the inputs first and then runs FixedUpdate, Update and SetBucketRange in that order.
 * Report reads back the speed, lock and range controllers of the boom prismatic and the bucket
 * hinge.
 */
using System.Reflection;
using AGXUnity;
using UnityEngine;
using VehicleDynamics.AGX;
using VehicleDynamics.ComponentBasedModel;

// Plays Unity's part: lays out the wheel loader as a scene would and runs its frames.
public class Scene
{
    /// <summary>
    /// Prismatic constraints get a 0..1 range and hinges get -3.14..3.14 radians, each with its
    /// range controller already enabled.
    /// </summary>
    public Constraint BoomPrismatic { get; } = MakeConstraint(new agx.Prismatic(), 0f, 1f);
    public Constraint BoomHinge { get; } = MakeConstraint(new agx.Hinge(), -3.14f, 3.14f);
    public Constraint BucketPrismatic { get; } = MakeConstraint(new agx.Prismatic(), 0f, 1f);
    public Constraint BucketHinge { get; } = MakeConstraint(new agx.Hinge(), -3.14f, 3.14f);
    public WheelLoaderController Controller { get; } = new WheelLoaderController();
    public HydraulicLock HydraulicLock { get; } = new HydraulicLock();

    private readonly bool _testScene;

    public Scene(bool testScene = false)
    {
        _testScene = testScene;
        // Every field is written before the container injects dependencies and before Start runs,
        // as a scene's serialized fields exist before Start.
        Set("BoomPrismatic", BoomPrismatic);
        Set("BucketPrismatic", BucketPrismatic);
        Set("_boomHinge", BoomHinge);
        Set("_bucketHinge", BucketHinge);
        // boom degrees to the bucket hinge's range in radians
        Set("bucketMinRangeCurve", new AnimationCurve(new Keyframe(0f, -1f), new Keyframe(80f, -0.5f)));
        Set("bucketMaxRangeCurve", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(80f, 1.5f)));
        Set("isTestScene", testScene);
        // A test scene turns the controller off, and Frame writes its commands into the _boom and
        // _bucket fields instead of the speed command properties.
        Set("controllerEnabled", !testScene);
        new VehicleContainer(Controller, HydraulicLock);
        Controller.SendMessage("Start");
    }

    public void Frame(float boomCmd, float bucketCmd, float boomStroke, float boomDegrees, float bucketDegrees, bool hydraulicLock, bool floating)
    {
        if (_testScene)
        {
            Set("_boom", boomCmd);
            Set("_bucket", bucketCmd);
        }
        else
        {
            Controller.NormalizedBoomSpeedCmd = boomCmd;
            Controller.NormalizedBucketSpeedCmd = bucketCmd;
        }
        BoomPrismatic.CurrentAngle = boomStroke;
        // Degrees are negated and turned into radians, so 30 gives about -0.5236 rad.
        BoomHinge.CurrentAngle = -boomDegrees / Mathf.Rad2Deg;
        BucketHinge.CurrentAngle = -bucketDegrees / Mathf.Rad2Deg;
        HydraulicLock.IsLocked = hydraulicLock;
        Controller.FloatingModeEnabled(floating);
        // FixedUpdate runs before Update, the order within a Unity frame, and SetBucketRange runs
        // after both.
        Controller.SendMessage("FixedUpdate");
        Controller.SendMessage("Update");
        Controller.SetBucketRange();
    }

    public string Report()
    {
        return $"boom {Joint(Controller.BoomValue, BoomPrismatic, Controller.IsBoomInRange())}"
            + $" | bucket {Joint(Controller.BucketValue, BucketHinge, Controller.IsBucketInRange())}"
            + $" | unloadingPosition {Controller.IsUnloadingPosition} unloading {Controller.IsUnloading}";
    }

    private static string Joint(float degrees, Constraint constraint, bool inRange)
    {
        TargetSpeedController speed = constraint.GetController<TargetSpeedController>();
        RangeController range = constraint.GetController<RangeController>();
        return $"{degrees:0.#}deg speed {(speed.Enable ? speed.Speed.ToString("0.##") : "off")}"
            + $" locked {constraint.GetController<LockController>().Enable}"
            + $" range {range.Range.Min:0.##}..{range.Range.Max:0.##} {(range.Enable ? "on" : "off")} inRange {inRange}";
    }

    public void Set(string field, object value)
    {
        // GetField finds only non-public instance fields, inherited protected ones included. A
        // name that matches no field makes GetField return null and SetValue throw a
        // NullReferenceException.
        typeof(WheelLoaderController).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Controller, value);
    }

    private static Constraint MakeConstraint(object native, float min, float max)
    {
        Constraint constraint = new Constraint(native, new RangeReal(min, max));
        constraint.GetController<RangeController>().Enable = true;
        return constraint;
    }
}
