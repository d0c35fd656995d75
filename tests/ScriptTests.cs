/*
 * Drives the car and camera scripts through the stub engine much as the example does: the
 * constructor rebuilds a scene with the car at (30, 0, 0), four wheel colliders on a steering and
 * a motor axle, and Start already sent. Each test then places the front wheels or sets time or
 * velocity, and sends FixedUpdate or Update. It then checks the wheels, spawned clones or the
 * camera against values worked out from the same half ellipse of markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class ScriptTests
{
    readonly GameObject car;
    readonly Rigidbody rb;
    readonly carController controller;
    readonly WheelCollider[] wheels;

    public ScriptTests()
    {
        // The scene list and Time.time are static and xUnit builds a new instance for each test,
        // so resetting here keeps markers and finds from earlier tests out.
        GameObject.scene.Clear();
        Time.time = 0;
        car = new GameObject("car_root");
        car.transform.position = new Vector3(30, 0, 0);
        rb = car.AddComponent<Rigidbody>();
        controller = car.AddComponent<carController>();
        (controller.a, controller.vmax, controller.d, controller.kp) = (1, 5, 1, 1);
        controller.point = new GameObject("point").AddComponent<Rigidbody>();
        controller.velpoint = new GameObject("velpoint").AddComponent<Rigidbody>();
        wheels = new[] { "Wheel_left", "Wheel_right", "Wheel_left2", "Wheel_right2" }.Select(tag => new GameObject(tag) { tag = tag }.AddComponent<WheelCollider>()).ToArray();
        controller.axleInfos = new List<AxleInfo>
        {
            new AxleInfo { leftWheel = wheels[0], rightWheel = wheels[1], steering = true },
            new AxleInfo { leftWheel = wheels[2], rightWheel = wheels[3], motor = true },
        };
        car.SendMessage("Start");
    }

    /// <summary>
    /// Both front wheels share the point, so any position taken from either wheel or their middle
    /// is that point.
    /// </summary>
    void PlaceFrontAxle(Vector3 middle) => wheels[0].transform.position = wheels[1].transform.position = middle;

    /// <summary>
    /// The i-th of 100 points on a half ellipse with semi-axes 30 along x and 50 along z: i = 0
    /// gives (30, 0, 0), the car's start, and i = 99 gives (-30, 0, 0).
    /// </summary>
    static Vector3 Marker(int i) => new Vector3(30 * MathF.Cos(MathF.PI * i / 99), 0, 50 * MathF.Sin(MathF.PI * i / 99));

    static List<Vector3> Clones(string name) => GameObject.scene.Where(g => g.name == name).Select(g => g.transform.position).ToList();

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f);

    /// <summary>
    /// Compares by the absolute dot product, since q and -q describe the same rotation.
    /// </summary>
    static void Same(Quaternion a, Quaternion b) => Assert.True(MathF.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.99999f);

    [Fact]
    public void StartLaysHundredMarkersFromEndToEndOfTheHalfEllipse()
    {
        List<Vector3> markers = Clones("point(Clone)");
        Assert.Equal(100, markers.Count);
        Near(new Vector3(30, 0, 0), markers[0]);
        Near(new Vector3(-30, 0, 0), markers[99]);
    }

    [Fact]
    public void SteeringWheelsAimTenMarkersAheadOrAtTheLast()
    {
        foreach (var (nearest, aimed) in new[] { (0, 10), (95, 99) })
        {
            PlaceFrontAxle(Marker(nearest));
            car.SendMessage("FixedUpdate");
            Vector3 toward = Marker(aimed) - Marker(nearest);
            // The car's rotation is identity, so this world angle is the steer angle; at nearest 0
            // the aim is Marker(10), about (-1.5, 0, 15.6) away, giving roughly -5.5 degrees.
            float expected = MathF.Atan2(toward.x, toward.z) * 180 / MathF.PI;
            Assert.Equal(expected, wheels[0].steerAngle, 3);
            Assert.Equal((wheels[0].steerAngle, 0f), (wheels[1].steerAngle, wheels[2].steerAngle));
        }
    }

    [Fact]
    public void MotorWheelsGetTheProfileTorqueOneStepLater()
    {
        float left = 0;
        // Path length over the last four marker gaps, about 6.3, so the braking case expects about
        // 2.5.
        for (int i = 96; i < 100; i++) left += Vector3.Distance(Marker(i - 1), Marker(i));
        // Ramp, cruise, braking and zero within 0.1 of the end, with kp = 1 on a car at rest.
        foreach (var (time, nearest, reference) in new[] { (2f, 0, 2f), (10f, 0, 5f), (10f, 95, 2 / 5f * left), (10f, 99, 0f) })
        {
            Time.time = time;
            PlaceFrontAxle(Marker(nearest));
            float before = wheels[3].motorTorque;
            car.SendMessage("FixedUpdate");
            // The first step must leave the torque as it was, since a newly computed value reaches
            // the wheels only on the next step.
            Assert.Equal(before, wheels[3].motorTorque);
            car.SendMessage("FixedUpdate");
            Assert.Equal(reference, wheels[2].motorTorque, 3);
            Assert.Equal((wheels[2].motorTorque, 0f), (wheels[3].motorTorque, wheels[0].motorTorque));
        }
    }

    [Fact]
    public void DerivativeTermDampsARiseInSpeed()
    {
        (controller.kp, controller.kd) = (0, 1);
        // Time stays 0, so only speed changes: a rise of 1 in one 0.02 s step is 50 per second and
        // kd = 1 makes -50; the third step still shows it because of the one-step lag.
        foreach (float speed in new float[] { 1, 2, 2 })
        {
            rb.velocity = new Vector3(0, 0, speed);
            car.SendMessage("FixedUpdate");
        }
        Assert.Equal(-50, wheels[2].motorTorque, 2);
    }

    [Fact]
    public void VisualWheelTakesTheColliderPoseAndChildlessCollidersAreLeftAlone()
    {
        Transform visual = new GameObject("visual").transform;
        visual.SetParent(wheels[0].transform);
        PlaceFrontAxle(Marker(0));
        wheels[0].transform.rotation = Quaternion.Euler(0, 30, 0);
        car.SendMessage("FixedUpdate");
        wheels[0].GetWorldPose(out Vector3 position, out Quaternion rotation);
        Near(position, visual.position);
        Same(rotation, visual.rotation);
    }

    [Fact]
    public void EachStepPlotsSpeedAgainstTime()
    {
        rb.velocity = new Vector3(0, 0, 3);
        Time.time = 4;
        car.SendMessage("FixedUpdate");
        Near(new Vector3(3, 3, 4), Clones("velpoint(Clone)").Single());
    }

    [Fact]
    public void CameraFollowsTheCarOnlyAsItsFlagsSay()
    {
        car.transform.rotation = Quaternion.Euler(0, 90, 0);
        // The car turns from 90 to 120 degrees, so the camera is expected to turn a further 30
        // degrees from its start.
        Quaternion start = Quaternion.Euler(20, 90, 0), turned = Quaternion.Euler(0, 30, 0) * start;
        GameObject camera = new GameObject("camera");
        (camera.transform.position, camera.transform.rotation) = (new Vector3(20, 5, 0), start);
        cameraController follow = camera.AddComponent<cameraController>();
        follow.FollowPosition = follow.FollowRotation = true;
        camera.SendMessage("Start");
        camera.SendMessage("Update");
        Same(start, camera.transform.rotation);
        foreach (bool flags in new[] { true, false })
        {
            follow.FollowPosition = follow.FollowRotation = flags;
            (car.transform.position, car.transform.rotation) = flags ? (new Vector3(30, 0, 5), Quaternion.Euler(0, 120, 0)) : (new Vector3(0, 0, 0), Quaternion.identity);
            camera.SendMessage("Update");
            // With the flags on, the car's shift of (0, 0, 5) moves the camera by the same amount
            // without swinging it round the car; with the flags off the car jumps to the origin
            // and the camera keeps that pose.
            Near(new Vector3(20, 5, 5), camera.transform.position);
            Same(turned, camera.transform.rotation);
        }
    }
}
