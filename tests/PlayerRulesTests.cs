/*
 * Checks finer rules of the player by driving its menu and exercise scenes through PlayerSession's
 * text commands, then reading back scene objects and the shared Variables instance. It covers the
 * untimed clock and reversal bar, wrap-around of orientation steps, live clamps and trigger
 * toggling, which planetarium controls appear, and how light gaps and mirror angles are rounded.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the menu and the exercise rest on, through the player's scenes.
public class PlayerRulesTests : PlayerSession
{
    [Fact]
    public void UntimedClockCountsUpStopsOnPauseAndTheReversalBarResetsWhenTurnedOff()
    {
        // With a 10 s reversal interval, 3 s of play fills the bar to 3 / 10 = 0.3. An untimed
        // Time counts up just like ElapsedTime.
        Do("toggle Reversal on", "slider ReversalInterval 10", "click Start", "click Play", "wait 3");
        Assert.Equal(("3", "3"), (Text("Time"), Text("ElapsedTime")));
        Assert.Equal(0.3f, Value("ReversalFeedback"), 2);
        Do("toggle Reversal off");
        Assert.Equal(0f, Value("ReversalFeedback"));
        // While paused, the clock holds at 3. No reversal has happened, so the speed is still 20.
        Do("click Pause", "wait 2");
        Assert.Equal("3", Text("Time"));
        Assert.Equal(20f, V.RotationSpeed);
    }

    [Fact]
    public void OrientationStepsWrapKeepingTheirSignPlanetariumTurnsItsLightsAndOptotreeStaysLevel()
    {
        Do("click Start");
        // One step adds about a third of a degree: 359.9 passes 360 and wraps to 0.233, while
        // -359.9 passes -360 and wraps to -0.233, keeping its sign.
        V.VerticalOrientation = 359.9f;
        RotationManager.instance.IncrementPlayerVertOrientation();
        V.HorizontalOrientation = -359.9f;
        RotationManager.instance.DecrementPlayerHorOrientation();
        Assert.Equal((0.233f, -0.233f), ((float)Math.Round(V.VerticalOrientation, 3), (float)Math.Round(V.HorizontalOrientation, 3)));
        // eulerAngles comes back in [0, 360), so -0.233 reads as 359.767 and 360 is taken off.
        Assert.Equal(-0.233f, Engine.Find("Orientation").transform.eulerAngles.z - 360, 3);

        // In the planetarium, the vertical orientation tilts PlanetariumPivot instead and leaves
        // Orientation unrotated.
        Do("click Close", "toggle Planetarium on", "slider VerticalOrientation 30", "click Start");
        Assert.Equal(30f, Engine.Find("PlanetariumPivot").transform.eulerAngles.x, 3);
        Assert.Equal(Quaternion.identity, Engine.Find("Orientation").transform.rotation);

        Do("click Close", "toggle Optotree on", "click Start", "press Keypad2 1", "press T");
        Assert.Equal(("0", "0"), (Text("VerticalOrientation"), Text("HorizontalOrientation")));
        Assert.Equal(Quaternion.identity, Engine.Find("Orientation").transform.rotation);
    }

    [Fact]
    public void LiveSpeedAndOpacityAreClampedAndStickAndTriggersNeedTheirThresholds()
    {
        // One second of RightArrow from 20 stops at 50, and three seconds of LeftArrow stop at
        // -50. A -0.3 stick push afterwards leaves -50 in place.
        Do("click Start", "press RightArrow 1");
        Assert.Equal(50f, V.RotationSpeed);
        Do("press LeftArrow 3", "press KeypadPlus 1", "axis HorizontalRight -0.3", "wait 0.5", "axis TriggerRight 0.5");
        Assert.Equal((-50f, 100f), (V.RotationSpeed, V.Opacity));
        Assert.True(Shown("Target"));
        // From a shown Target, a full pull followed by a half release hides it. It shows again
        // only after the trigger goes back to 0 and is pulled fully.
        Do("axis TriggerRight 1", "wait 0.5", "axis TriggerRight 0.5");
        Assert.False(Shown("Target"));
        Do("axis TriggerRight 0", "axis TriggerRight 1");
        Assert.True(Shown("Target"));
    }

    [Fact]
    public void PlanetariumControlsShowOnlyForThePlanetariumAndByRoomShape()
    {
        Assert.False(Shown("LightSize") || Shown("RoomShapeBlock") || Shown("WallFront") || Shown("SphereSize"));
        Do("toggle Planetarium on");
        Assert.True(Shown("LightSize") && Shown("RoomShapeBlock") && Shown("WallFront") && !Shown("SphereSize"));
        // RoomShape 1 is the sphere, so its size slider takes the place of the wall sliders.
        Do("dropdown RoomShape 1");
        Assert.True(Shown("SphereSize") && !Shown("WallRight"));
        Do("click Start");
        Assert.True(Shown("PlanetariumTitle") && Shown("SphereSize") && !Shown("WallFront") && Shown("SphericRoom"));
        Do("click Close", "toggle Barany on", "click Start");
        Assert.False(Shown("PlanetariumTitle") || Shown("LightGaps") || Shown("SphereSize") || Shown("PlanetariumWalls"));
    }

    [Fact]
    public void LightRingRoundsTheGapDownToADivisorOf360AndAGapBelowOneThrows()
    {
        Do("toggle Planetarium on", "click Start");
        var lights = Get<PlanetariumLights>("PlanetariumLights");
        // The kept gap is the largest divisor of 360 not above the typed one: 7 → 6, 25 → 24, 16 →
        // 15, while 90 already divides 360.
        foreach (var (typed, kept, count) in new[] { (7, 6, 422), (25, 24, 57), (16, 15, 62), (90, 90, 2) })
        {
            Do("slider LightGaps " + typed);
            Assert.Equal((kept, count), ((int)V.LightGapsAngle, lights.Lights.Count));
        }
        // A gap below one has no whole divisor of 360 to round down to, and the refresh divides by
        // zero.
        V.LightGapsAngle = 0.5f;
        Assert.Throws<DivideByZeroException>(() => lights.RefreshPlanetarium());
    }

    [Fact]
    public void MirrorBallRoundsTheAngleDownAndAnUnreadableAngleBreaksTheBuild()
    {
        Do("click Start");
        var ball = Get<MirrorBall>("MirrorBall");
        foreach (var (index, kept) in new[] { (1, 6), (3, 24), (4, 45) })
        {
            Do("dropdown MirrorAngle " + index, "click MirrorBuild");
            Assert.Equal((kept, kept), (Value("MirrorAngleValue"), ball.m_angle));
        }
        // A non-numeric option at index 5 makes the build leave the angle at 0 and create no spots
        // under Ball.
        Get<Dropdown>("MirrorAngle").options.Add(new Dropdown.OptionData("x"));
        Do("dropdown MirrorAngle 5", "click MirrorBuild");
        Assert.Equal(0f, ball.m_angle);
        Assert.Equal(0, Engine.Find("Ball").transform.childCount);
    }
}
