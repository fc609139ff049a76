/*
 * Drifts cloud texture coordinates and turns the sky's billboard with them. Start seeds CloudUV
 * randomly in 0..1; each Update moves it with the wind, wraps every part back into 0..1 and sets
 * the billboard yaw from y.
 */
using UnityEngine;

public class TOD_Animation : MonoBehaviour
{
    public UnityEngine.Vector3 CloudUV { get; set; }

    public UnityEngine.Vector3 OffsetUV
    {
        get
        {
            UnityEngine.Vector3 flattenedPosition = transform.position*0.0001f;
            // The scaled position is turned by minus the object's yaw, so the offset follows the
            // object's heading.
            return UnityEngine.Quaternion.Euler(0.0f, -transform.rotation.eulerAngles.y, 0.0f) * flattenedPosition;
        }
    }

    [Tooltip("Speed of the wind that is acting on the clouds.")]
    public float WindSpeed = 1.0f;

    [Tooltip("Wind direction in degrees.")]
    public float WindDegrees = 0.0f;

    private TOD_Sky sky;

    protected void Start()
    {
        sky = GetComponent<TOD_Sky>();
        CloudUV = new UnityEngine.Vector3(Random.value, Random.value, Random.value);
    }

    protected void Update()
    {
        float sin = Mathf.Sin(Mathf.Deg2Rad * WindDegrees);
        float cos = Mathf.Cos(Mathf.Deg2Rad * WindDegrees);

        float rate = 0.001f * Time.deltaTime;
        float travel = WindSpeed * rate;

        float u = CloudUV.x;
        float v = CloudUV.y;
        float w = CloudUV.z;

        // y rises 0.0001 per second whatever the wind, so the billboard, set to y*360 degrees,
        // turns once per 10000 s.
        v += rate * 0.1f;
        u -= travel * sin;
        w -= travel * cos;

        // Subtracting the floor wraps into 0..1: -0.2 minus floor -1 gives 0.8.
        u -= Mathf.Floor(u);
        v -= Mathf.Floor(v);
        w -= Mathf.Floor(w);

        CloudUV = new UnityEngine.Vector3(u, v, w);

        sky.Components.BillboardTransform.localRotation = UnityEngine.Quaternion.Euler(0.0f, v * 360.0f, 0.0f);
    }
}
