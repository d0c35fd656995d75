/*
 * Drives a wheeled body along a half-ellipse of 100 markers built at start. Each physics step
 * finds the front-axle midpoint, steers toward a marker ahead of the nearest one, and applies the
 * torque computed in the step before. It then gets a reference speed from a profile that ramps up
 * with time and down with remaining path length. The error against measured forward speed goes to
 * a PID controller, which yields the next torque.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable] 
public class AxleInfo
{
    public WheelCollider leftWheel;
    public WheelCollider rightWheel;
    public bool motor;
    public bool steering;
}

public class carController : MonoBehaviour
{
    public List <AxleInfo> axleInfos; 
    public Rigidbody rb;
    public Rigidbody point;
    public Rigidbody velpoint;
    private float vr;
    private float torque;
    private float vap;
    public float a;
    public float vmax;
    public float d;
    public float kp;
    public float kd;
    public float ki;
    private float interror = 0;
    private Vector3 LocVel;
    Vector3[] traj = new Vector3 [100];
    private Vector3 P1;
    private Vector3 P2;
    private Vector3 P3;
    private Vector3 P4;
    private Vector3 Pm;
    private Vector3 Pm2;

    /// <summary>
    /// Sums segment lengths from marker 0 up to index, giving the path length along the polyline;
    /// the default -1 measures the whole path, and index 0 gives 0.
    /// </summary>
    private float ascissa(Vector3[] traj, int index=-1)
    {
        if (index == -1)
        {
            index = traj.Length-1;
        }
        float d = 0;
        for (int i=1; i<=index; i++)
        {
            d = d + Vector3.Distance(traj[i-1], traj[i]);
        }
        return d;
    }
    
    /// <summary>
    /// On equal distances the earlier marker wins, because the test is strict less-than.
    /// </summary>
    private int nearest_point(Vector3[] traj, Vector3 position)
    {
        float d = float.MaxValue;
        float dist;
        int index = 0;
        for (int i=0; i<traj.Length; i++)
        {
            dist = Vector3.Distance(position, traj[i]);
            if (dist < d)
            {
                d = dist;
                index = i;
            }
        }
        return index;
    }
    private float velocityprofile(float a, float vmax, float d, float t, Vector3[] traj, Vector3 position)
    {
        float l = ascissa(traj);
        int ind = nearest_point(traj, position);
        float si = ascissa(traj, ind);
        float vr;
        
        // The acceleration phase lasts vmax/a seconds from scene start, whatever the position;
        // with a=2 and vmax=10 it covers t up to 5.
        if (t <= vmax/a)
        {
            vr = a*t;
        }
        else if (l - si >= vmax*vmax/(2*d))
        {
            // Cruise holds while the remaining length is at least the braking distance vmax²/(2d).
            vr = vmax;
        }
        else if (l - si >= 0.1)
        {
            // Inside the braking distance, speed falls linearly with remaining length: with
            // vmax=10 and d=5 the braking distance is 10, so 4 left gives s0=6 and vr=-6+10=4,
            // reaching 0 at the end.
            float s0 = vmax*vmax/(2*d) - (l - si);
            vr = -2*d/vmax*s0 + vmax;
        }
        else 
        {
            // Within 0.1 of the path end the reference speed is zero.
            vr = 0;
        }
        return vr;
    }

    private float controltorque(float kp, float kd, float ki, float av, float vr, float vap = 0)
    {
        // The integral accumulates over every call since start.
        interror = interror + (vr - av) * Time.fixedDeltaTime;
        // The derivative term acts on the change in measured speed between steps, damping it.
        return kp*(vr - av) + kd*(vap - av)/Time.fixedDeltaTime + ki*interror;
    }
    private float compute_steer(Vector3[] traj, Vector3 pos)
    {
        Vector3 tangent;
        int ind = nearest_point(traj, pos);
        // The look-ahead point sits ten markers past the nearest one and is held at the last
        // marker near the end.
        if (ind + 10 < traj.Length)
        {
            tangent = traj[ind+10];
        }
        else
        {
            tangent = traj[traj.Length-1];
        }
        // Converts the direction into the car's local frame, so z is forward and x sideways for
        // the angle.
        Vector3 relativetangent = transform.InverseTransformDirection(tangent - pos);
        Debug.Log(tangent);
        return atan_2(relativetangent.z, relativetangent.x);
    }
    
    private float atan_2(float z, float x)
    {
        // Returns zero when the target lies straight ahead; otherwise the result is Atan2(x, z) in
        // degrees.
        if (x == 0)
        {
            return 0;
        }
        else
        {
            return Mathf.Atan2(x, z)*180/Mathf.PI;
        }
    }
    void Start()
    {
        // Builds a half-ellipse in the y=0 plane, spanning 30 along x and 50 along z, and spawns a
        // point marker at each sample.
        for (int i=0; i<traj.Length; i++)
        {
            // Markers run from angle 0 to PI, so the last marker stands at the far end of the
            // half-ellipse.
            traj[i] = new Vector3(30*Mathf.Cos(Mathf.PI*i/(traj.Length-1)), 0, 50*Mathf.Sin(Mathf.PI*i/(traj.Length-1)));
            Instantiate (point,traj[i], Quaternion.identity);
        }
    }
    public void ApplyLocalPositionToVisuals(WheelCollider collider)
    {
    // Wheels without a child visual are left as they are.
    if (collider.transform.childCount == 0) {
        return;
    }
    
    Transform visualWheel = collider.transform.GetChild(0);
 
    Vector3 position;
    Quaternion rotation;

    collider.GetWorldPose(out position, out rotation);
    visualWheel.transform.position = position;
    visualWheel.transform.rotation = rotation;
    }

    public void FixedUpdate()
    {
        P1 = GameObject.FindGameObjectWithTag("Wheel_left").transform.position;
        P2 = GameObject.FindGameObjectWithTag("Wheel_right").transform.position;
        // Midpoint of the wheels tagged Wheel_left and Wheel_right, with P1's height subtracted to
        // bring it down toward the y=0 plane of traj.
        Pm = (P1 + P2)/2 - new Vector3(0, P1.y, 0);
        
        P3 = GameObject.FindGameObjectWithTag("Wheel_left2").transform.position;
        P4 = GameObject.FindGameObjectWithTag("Wheel_right2").transform.position;
        Pm2 = (P3 + P4)/2 - new Vector3(0, P3.y, 0);
        // This torque was computed at the end of the previous step, so drive lags the controller
        // by one physics step, and the first step applies zero.
        float motor = torque;
        float steering = compute_steer(traj, Pm);
        foreach (AxleInfo axleInfo in axleInfos) {
            if (axleInfo.steering) {
                axleInfo.leftWheel.steerAngle = steering;
                axleInfo.rightWheel.steerAngle = steering;
            }
            if (axleInfo.motor) {
                axleInfo.leftWheel.motorTorque = motor;
                axleInfo.rightWheel.motorTorque = motor;
            }
            ApplyLocalPositionToVisuals(axleInfo.leftWheel);
            ApplyLocalPositionToVisuals(axleInfo.rightWheel);
        }
        rb = GetComponent<Rigidbody>();
        LocVel = transform.InverseTransformDirection(rb.velocity);
        // Spawns a marker at x equal to world-z velocity and z equal to time, tracing speed
        // against time in the scene.
        Instantiate (velpoint,new Vector3(rb.velocity.z, 3, Time.time), Quaternion.identity);
        vr = velocityprofile(a, vmax, d, Time.time, traj, Pm);
        torque = controltorque(kp, kd, ki, LocVel.z, vr, vap);
        // Kept for the next step's derivative term.
        vap = LocVel.z;
    }
}
