/*
 * Exercises the platform package's pieces in isolation: a state machine driven by logging test
 * states, the reading of a frame of hex byte strings into four corner loads and their sums, and a
 * Kalman filter fed seeded, noisy samples. The test states share one log list, so the order of
 * Enter and Exit calls across states can be asserted.
 */
using System;
using System.Collections.Generic;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

public class PlatformPackageTests
{
    /// <summary>
    /// Minimal state: it logs its own Enter and Exit and reports a fixed id. From Process it moves
    /// to next, or stays in itself when next is null.
    /// </summary>
    class Step : StateMachine.State
    {
        public List<string> log;
        public string name;
        public int id;
        public StateMachine.State next;
        public override void Enter() { log.Add("enter " + name); }
        public override StateMachine.State Process() { return next ?? this; }
        public override void Exit() { log.Add("exit " + name); }
        public override int GetStateID() { return id; }
    }

    [Fact]
    public void StateMachineSwitchesOnePassAtATimeAndKeepsTheStopId()
    {
        Assert.False(new StateMachine(null).IsRunning());

        var log = new List<string>();
        var b = new Step { log = log, name = "b", id = 4, next = new StateMachine.Stop((int)State.Quitting) };
        var a = new Step { log = log, name = "a", id = 2, next = b };
        var machine = new StateMachine(a);
        Assert.Equal(2, machine.GetStateID());

        // One Process call makes a single switch, with a's Exit logged before b's Enter.
        machine.Process();
        Assert.Equal(new[] { "enter a", "exit a", "enter b" }, log);
        Assert.True(machine.IsRunning());
        Assert.Equal(4, machine.GetStateID());

        // b now hands over to the Stop. After these calls the machine has stopped, b was exited
        // last, and the reported id is the one the Stop carries.
        machine.Process();
        machine.Process();
        Assert.False(machine.IsRunning());
        Assert.Equal((int)State.Quitting, machine.GetStateID());
        Assert.Equal("exit b", log[log.Count - 1]);
    }

    [Fact]
    public void FrameIsReadIntoCornerLoadsAndWeights()
    {
        // Counter 7, then 20 kg, 10 kg, 30 kg and 5 kg in grams.
        var frame = new List<string> { "FF", "FF", "FE", "00", "07", "00", "4E", "20", "00", "27", "10", "00", "75", "30", "00", "13", "88" };
        var tick = new TickInformation(frame);

        Assert.Equal(new[] { 20f, 10f, 30f, 5f }, new[] { tick.frontLeft, tick.frontRight, tick.rearLeft, tick.rearRight });
        // Corner sums: total 20+10+30+5 = 65, front 20+10 = 30, rear 30+5 = 35, left 20+30 = 50,
        // right 10+5 = 15.
        Assert.Equal(65f, tick.GetWeight(PlatformWeightFlag.Total));
        Assert.Equal(30f, tick.GetWeight(PlatformWeightFlag.Front));
        Assert.Equal(35f, tick.GetWeight(PlatformWeightFlag.Rear));
        Assert.Equal(50f, tick.GetWeight(PlatformWeightFlag.Left));
        Assert.Equal(15f, tick.GetWeight(PlatformWeightFlag.Right));
        // The operators act corner by corner: (0.5t + t) / 2 - t = -0.25t, so the total is -0.25 ×
        // 65 = -16.25.
        Assert.Equal(-16.25f, ((0.5f * tick + tick) / 2f - tick).GetTotalWeight());
    }

    [Fact]
    public void KalmanFilterSettlesOnASteadyLoadAndFollowsARamp()
    {
        var random = new System.Random(3);
        var start = new DateTime(2024, 1, 1);
        // Seeded long before the first sample, as with a baseline stored at an old tare.
        var filter = new KalmanFilter(new Vector4(0, 0, 0, 0), KalmanFilter.KalmanModel.CONSTANT_JERK, 0.01f, 0.00121f, DateTime.MinValue);

        DateTime date = start;
        for (int i = 0; i < 600; i++)
        {
            // 75 samples a second, so 600 samples span 8 s, each within ±0.05 kg of 40.
            date = start.AddSeconds(i / 75.0);
            filter.Apply(40f + (float)(random.NextDouble() - 0.5) * 0.1f, date);
        }
        Assert.InRange(filter.PredictWithoutChange(date).x, 39.95f, 40.05f);

        // 5 kg/s for 8 s: the filter tracks it without lag and its speed matches.
        for (int i = 1; i <= 600; i++)
        {
            // The ramp starts at 8 s. Its last sample, i = 600 at 16 s, is 40 + 5 × 8 = 80 kg, so
            // 0.2 s later the estimate should be 81, with a rate of about 5 in y.
            date = start.AddSeconds(8 + i / 75.0);
            filter.Apply(40f + 5f * i / 75f + (float)(random.NextDouble() - 0.5) * 0.1f, date);
        }
        Vector4 ahead = filter.PredictWithoutChange(date.AddSeconds(0.2));
        Assert.InRange(ahead.x, 81f - 0.1f, 81f + 0.1f);
        Assert.InRange(ahead.y, 4.8f, 5.2f);
    }
}
