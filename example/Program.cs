// Does the engine's part: builds the scene, calls the scripts' messages and moves the car.
using System;
using System.Collections.Generic;
using UnityEngine;

// Six command-line numbers fill a, vmax, d, kp, kd and ki below, in that order; with any other
// count the six defaults are used.
float[] values = args.Length == 6 ? Array.ConvertAll(args, float.Parse) : new[] { 1, 5, 1, 5, 0, 0.1f };
GameObject car = new GameObject("car_root");
car.transform.position = new Vector3(30, 0, 0);
Rigidbody rb = car.AddComponent<Rigidbody>();
carController controller = car.AddComponent<carController>();
(controller.a, controller.vmax, controller.d, controller.kp, controller.kd, controller.ki) = (values[0], values[1], values[2], values[3], values[4], values[5]);
controller.point = new GameObject("point").AddComponent<Rigidbody>();
controller.velpoint = new GameObject("velpoint").AddComponent<Rigidbody>();
// Makes a wheel whose name and tag match and gives it one child, named with a _visual suffix, to
// be posed as the visible wheel.
WheelCollider Wheel(string tag)
{
    GameObject wheel = new GameObject(tag) { tag = tag };
    new GameObject(tag + "_visual").transform.SetParent(wheel.transform);
    return wheel.AddComponent<WheelCollider>();
}
AxleInfo front = new AxleInfo { leftWheel = Wheel("Wheel_left"), rightWheel = Wheel("Wheel_right"), steering = true };
AxleInfo rear = new AxleInfo { leftWheel = Wheel("Wheel_left2"), rightWheel = Wheel("Wheel_right2"), motor = true };
controller.axleInfos = new List<AxleInfo> { front, rear };
GameObject cam = new GameObject("camera");
(cam.transform.position, cam.transform.rotation) = (new Vector3(30, 5, -10), Quaternion.Euler(20, 0, 0));
cameraController follow = cam.AddComponent<cameraController>();
follow.FollowPosition = follow.FollowRotation = true;
car.SendMessage("Start");
cam.SendMessage("Start");

float speed = 0, yaw = 0, dt = Time.fixedDeltaTime;
// Time only advances where the loop adds dt, so 0.02 s steps run about 2000 times before 40 s.
for (int step = 0; Time.time < 40; step++)
{
    Quaternion heading = car.transform.rotation;
    // Before each FixedUpdate the wheels are put 1 unit either side of the car, 1.2 ahead for the
    // steering axle or behind for the other, turned with the car, so the controller sees the
    // present pose.
    foreach (AxleInfo axle in controller.axleInfos)
        foreach (var (wheel, x) in new[] { (axle.leftWheel, -1f), (axle.rightWheel, 1f) })
            (wheel.transform.position, wheel.transform.rotation) = (car.transform.position + heading * new Vector3(x, 0, axle.steering ? 1.2f : -1.2f), heading);
    car.SendMessage("FixedUpdate");
    // The motor wheels' torque speeds the car up along its heading; the steering angle turns it.
    speed += rear.leftWheel.motorTorque * dt;
    // A bicycle model with the axles 2.4 apart: yaw rate is speed times tan(steer) over 2.4, from
    // radians to degrees; at speed 5 and a 45 degree steer one step adds 0.1/2.4 rad, about 2.39
    // degrees.
    yaw += speed * dt * MathF.Tan(front.leftWheel.steerAngle * Mathf.PI / 180) / 2.4f * 180 / Mathf.PI;
    car.transform.rotation = Quaternion.Euler(0, yaw, 0);
    rb.velocity = car.transform.rotation * new Vector3(0, 0, speed);
    car.transform.position = car.transform.position + rb.velocity * dt;
    Time.time += dt;
    cam.SendMessage("Update");
    // Prints every 100 steps, that is every 2 s, and once more at the last step.
    if (step % 100 == 0 || Time.time >= 40)
        Console.WriteLine($"t={Time.time:F2} car={car.transform.position} speed={speed:F2} steer={front.leftWheel.steerAngle:F2} torque={rear.leftWheel.motorTorque:F2} camera={cam.transform.position}");
}
