/*
 * Keeps the camera tied to the object named car_root, reapplying the position offset and relative
 * rotation it had at start, each behind its own switch.
 */
using UnityEngine;

public class cameraController : MonoBehaviour
{
    private GameObject car;
    private Vector3 offset;
    private Vector3 freeMovement;
    private Quaternion angles;

    public bool FollowRotation;
    public bool FollowPosition;
    // Start is called before the first frame update
    void Start()
    {
        car = GameObject.Find("car_root");
        offset = transform.position - car.transform.position;
        angles = Quaternion.Inverse(car.transform.rotation)*transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        if(FollowPosition)
        {
            // The offset stays in world axes, so the camera does not swing round when the car
            // turns.
            transform.position = car.transform.position + offset;
        }
        if(FollowRotation)
        {
            transform.rotation = car.transform.rotation * angles;
        }
    }
}
