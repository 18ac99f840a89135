/*
 * Runs Scene frames against the controller and reads each joint through State, which gives the
 * target-speed enable, the speed and the lock enable. Each test builds a fresh Scene and may
 * override a private field with Set before its first frame.
 */
using AGXUnity;
using Xunit;

public class WheelLoaderControllerTests
{
    [Fact]
    public void BoomLeverDrivesTheBoomPrismaticAndLocksAtZeroAndAtTheRangeEnds()
    {
        Scene scene = new Scene();
        scene.Set("RPMmod", 0.5f);
        scene.Frame(1, 0, 0.5f, 30, 0, false, false);
        // A full raise lever with RPMmod 0.5 is expected to give speed 0.4 with no lock.
        Assert.Equal((true, 0.4f, false), State(scene.BoomPrismatic));

        scene.Frame(0, 0, 0.5f, 30, 0, false, false);
        Assert.False(State(scene.BoomPrismatic).SpeedOn);
        Assert.True(State(scene.BoomPrismatic).Locked);
        // Releasing the lever is expected to lock the joint at its current stroke of 0.5.
        Assert.Equal(0.5f, scene.BoomPrismatic.GetController<LockController>().Position);

        scene.Frame(-1, 0, 1, 30, 0, false, false);
        // At stroke 1, the top of the 0..1 range, lowering still drives, but raising is expected
        // to lock.
        Assert.Equal((true, -0.4f, false), State(scene.BoomPrismatic));
        scene.Frame(1, 0, 1, 30, 0, false, false);
        Assert.True(State(scene.BoomPrismatic).Locked);

        scene.Frame(1, 0, 0, 30, 0, false, false);
        scene.Frame(-1, 0, 0, 30, 0, false, false);
        // At stroke 0, lowering is expected to lock the joint.
        Assert.True(State(scene.BoomPrismatic).Locked);
    }

    [Fact]
    public void BucketLeverDrivesTheBucketHinge()
    {
        Scene scene = new Scene();
        scene.Set("bucketMod", 0.5f);
        scene.Frame(0, -1, 0.5f, 30, 20, false, false);
        // The expected -0.5 equals -1 × bucketMod 0.5 × the default RPMmod of 1, the product
        // SetHingeSpeed forms.
        Assert.Equal((true, -0.5f, false), State(scene.BucketHinge));

        scene.Frame(0, 0, 0.5f, 30, 20, false, false);
        Assert.True(State(scene.BucketHinge).Locked);
        // The lock position is expected to equal the hinge angle, -20 degrees, or about -0.349
        // rad.
        Assert.Equal(scene.BucketHinge.GetCurrentAngle(), scene.BucketHinge.GetController<LockController>().Position);
    }

    [Fact]
    public void InterlocksHoldTheLevers()
    {
        Scene hydraulicLocked = new Scene();
        hydraulicLocked.Frame(1, 1, 0.5f, 30, 0, true, false);
        // The hydraulic lock is expected to leave both joints in the state ResetConstraint gives:
        // speed on at 0 and no lock.
        Assert.Equal((true, 0, false), State(hydraulicLocked.BoomPrismatic));
        Assert.Equal((true, 0, false), State(hydraulicLocked.BucketHinge));

        Scene engineOff = new Scene();
        engineOff.Set("engineOn", false);
        Scene modeOff = new Scene();
        modeOff.Controller.WheelLoaderModeEnbled = false;
        Scene controllerOff = new Scene();
        controllerOff.Set("controllerEnabled", false);
        // Engine off, mode off and controller off are each expected to lock both joints despite
        // full levers.
        foreach (Scene scene in new[] { engineOff, modeOff, controllerOff })
        {
            scene.Frame(1, 1, 0.5f, 30, 0, false, false);
            Assert.True(State(scene.BoomPrismatic).Locked);
            Assert.True(State(scene.BucketHinge).Locked);
        }
    }

    [Fact]
    public void FloatingModeFreesTheBoomAndGivesItBack()
    {
        Scene scene = new Scene();
        scene.Frame(1, 0, 0.5f, 30, 0, false, true);
        RangeController range = scene.BoomPrismatic.GetController<RangeController>();

        scene.Frame(0, 0, 0.5f, 30, 0, false, true);
        Assert.Equal((false, 0, false), State(scene.BoomPrismatic));
        Assert.False(range.Enable);
        // The LockController's enabled flag is checked here, not its Enable property.
        Assert.False(scene.BoomPrismatic.GetController<LockController>().enabled);

        scene.Controller.FloatingModeEnabled(false);
        // Leaving floating mode is expected to restore a zero target speed and the boom's range.
        Assert.Equal((true, 0, false), State(scene.BoomPrismatic));
        Assert.True(range.Enable);
    }

    [Theory]
    [InlineData(80, -40, true, false)]
    [InlineData(80, -70, false, true)]
    [InlineData(60, -40, false, false)]
    [InlineData(60, -70, false, false)]
    public void UnloadingFromTheAngles(float boomDegrees, float bucketDegrees, bool unloadingPosition, bool unloading)
    {
        Scene scene = new Scene();
        // Only the 80 degree boom rows are expected to report anything: bucket -40 gives the
        // unloading position and -70 gives unloading.
        scene.Frame(0, 0, 0.5f, boomDegrees, bucketDegrees, false, false);
        Assert.Equal((unloadingPosition, unloading), (scene.Controller.IsUnloadingPosition, scene.Controller.IsUnloading));
    }

    [Fact]
    public void BucketRangeFollowsTheBoomAngle()
    {
        Scene scene = new Scene();
        scene.Frame(0, 0, 0.5f, 40, 0, false, false);
        RangeReal range = scene.BucketHinge.GetController<RangeController>().Range;
        // 40 degrees is halfway along the curves' 0..80 keys, so linear evaluation gives -1 + 0.25
        // = -0.75 and 1 + 0.25 = 1.25.
        Assert.Equal((-0.75f, 1.25f), (range.Min, range.Max));
        Assert.True(scene.Controller.IsBucketInRange());

        scene.Frame(0, 0, 0.5f, 40, 60, false, false);
        // 60 degrees becomes about -1.047 rad, which is below -0.75.
        Assert.False(scene.Controller.IsBucketInRange());
    }

    [Fact]
    public void TestSceneSlidersDriveTheLevers()
    {
        Scene scene = new Scene(true);
        scene.Frame(1, -0.5f, 0.5f, 30, 0, false, false);
        // Both expected speeds are 0.8 times the slider value: 1 gives 0.8 and -0.5 gives -0.4.
        Assert.Equal((true, 0.8f, false), State(scene.BoomPrismatic));
        Assert.Equal((true, -0.4f, false), State(scene.BucketHinge));
    }

    private static (bool SpeedOn, float Speed, bool Locked) State(Constraint constraint)
    {
        TargetSpeedController speed = constraint.GetController<TargetSpeedController>();
        return (speed.Enable, speed.Speed, constraint.GetController<LockController>().Enable);
    }
}
