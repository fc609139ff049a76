/*
 * Lays out a ball of spotlights on a small sphere around m_ball and handles the scene's UI
 * callbacks for it. SetBall rebuilds the ball: it resets its scale and tilt, destroys every light
 * in m_lights, then Make_Sphere snaps m_angle to a divisor of 360, spawns one spotlight per
 * distinct grid point and restores the saved rotation. The angle, intensity and hole setters only
 * store values, so they reach the lights at the next SetBall. The other handlers swap between the
 * cube and sphere environments, move the cube walls, set preset tilts and parent the environment
 * to the camera eye.
 */
using UnityEngine;
using UnityEngine.UI;

using Valve.VR;
using System.Collections.Generic;

public class MirrorBall : MonoBehaviour
{
    [SerializeField] private Transform m_ball;
    [SerializeField] private Transform m_ball_clone;
    [SerializeField] private Light m_ball_light;
    /// <summary>
    /// Spotlight instances owned by the ball; SetBall empties it before each rebuild, and
    /// Make_Sphere checks it for duplicate points.
    /// </summary>
    [SerializeField] private List<GameObject> m_lights;
    [SerializeField] private GameObject m_light_model;

    [SerializeField] private Transform m_cam_eye;

    [SerializeField] private Transform m_environment;
    [SerializeField] private Transform m_cube_environment;
    [SerializeField] private Transform m_sphere_environment;
    [SerializeField] private Transform m_shpere_example;

    [SerializeField] private GameObject m_sphereCanvas;
    [SerializeField] private GameObject m_cubeCanvas;

    [SerializeField] private GameObject m_start_button;
    [SerializeField] private GameObject m_stop_button;

    [SerializeField] private Slider m_slider_angle;
    [SerializeField] private Dropdown m_drop_angle;
    [SerializeField] private GameObject m_corners;
    [SerializeField] private bool m_display_corners;


    public float m_sphere_diameter = 0.5f;
    public float m_intensity = 10f;
    public float m_angle = 5.0f;
    public float m_hole_diameter = 2f;
    public float m_speed = 5f;
    /// <summary>
    /// Starts at 1; Reverse and ReverseSystem only negate it.
    /// </summary>
    public float m_reverse = 1f;

    public bool m_sphere_wall, m_start;
    public float m_h_rot, m_v_rot;
    public bool m_reverse_on;
    private bool m_apply, m_enslavment; 
    public float m_timer_reverse, m_time_reverse;

    /// <summary>
    /// Fixed ball size in world units: lights sit at half of it (0.05) from m_ball's centre, and
    /// the ball light's range is twice it (0.2).
    /// </summary>
    private float m_diameter = 0.1f;
    private Quaternion m_last_rotation;

    public float m_opacity;

    [SerializeField] private GameObject[] walls;

    public Slider m_speed_slider, m_opacity_slider;

    // Start is called before the first frame update
    void Start()
    {
        // Starts from an empty list, so the first SetBall has nothing to destroy.
        m_lights = new List<GameObject>();
        SetBall();
    }

    /// <summary>
    /// _radius is scaled by 100 before use, so 0.5 gives a uniform scale of 50 on the dome.
    /// </summary>
    public void ModifySphereEnvironment(float _radius)
    {
        _radius *= 100.0f;
        m_sphere_environment.localScale = new Vector3(_radius, _radius, _radius);
    }

    public void SetBall()
    {
        // Saved first so Make_Sphere can put this object's rotation back after laying out the
        // lights.
        m_last_rotation = transform.rotation;
        m_apply = false;

        m_ball.localScale = new Vector3(m_diameter, m_diameter, m_diameter);
        // The parent is tilted 90° on x during layout; Make_Sphere resets it to identity
        // afterwards, and the child lights turn with it.
        m_ball.parent.eulerAngles = new Vector3(90, 0, 0);
        m_ball_clone.localScale = new Vector3(m_diameter, m_diameter, m_diameter);
        m_ball_light.range = m_diameter * 2f;

        // Destroy is deferred to the end of the frame, but each entry is removed now, so the list
        // is empty and Make_Sphere's duplicate check never matches lights that are being torn
        // down.
        while(m_lights.Count > 0)
        {
            Destroy(m_lights[m_lights.Count - 1]);
            m_lights.RemoveAt(m_lights.Count - 1);
        }

        m_lights.Clear();

        Make_Sphere();
    }

    private void ReverseSystem()
    {
        // Counts down only while reversing and the run are both on; with m_time_reverse 3, the
        // sign flips about every 3 seconds, and any overshoot below 0 is dropped on reload.
        if(m_reverse_on && m_start)
        {
            m_timer_reverse -= Time.deltaTime;

            if (m_timer_reverse <= 0)
            {
                m_reverse *= -1.0f;
                m_timer_reverse = m_time_reverse;
            }
        }
    }

    /// <summary>
    /// Zeroes the stored tilts and the ball parent's rotation; this object's own rotation is only
    /// rewritten by ApplyInitRot, H90 or V90.
    /// </summary>
    public void RestRot()
    {
        m_h_rot = 0f;
        m_v_rot = 0f;
        m_ball.parent.rotation = Quaternion.identity;
    }

    public void H90()
    {
        // Toggle with a ±0.1° tolerance for float drift: 90 goes to 0, and any other value, such
        // as 45, goes to 90. The h angle is applied on x and v on z.
        if(m_h_rot >= 89.9f && m_h_rot <= 90.1f)
        {
            m_h_rot = 0f;
        } else
        {
            m_h_rot = 90f;
        }

        transform.eulerAngles = new Vector3(m_h_rot, 0, m_v_rot);
    }

    public void V90()
    {

        if (m_v_rot >= 89.9f && m_v_rot <= 90.1f)
        {
            m_v_rot = 0f;
        }
        else
        {
            m_v_rot = 90f;
        }

        transform.eulerAngles = new Vector3(m_h_rot, 0, m_v_rot);
    }

    public void ApplyInitRot()
    {
        transform.eulerAngles = new Vector3(m_h_rot, 0, m_v_rot);
    }

    /// <summary>
    /// Alternative layout: each point averages two circle positions, and when a light's local y in
    /// m_ball is at or below -0.45, it is dropped only if the previous light was kept, so such
    /// lights alternate. It ends by applying the h/v tilt instead of the saved rotation.
    /// </summary>
    private void Make_Sphere_SAVE()
    {
        bool on_off = false;
        

        int factor = (int)m_angle;

        while(360 % factor > 0)
        {
            factor--;
        }

        m_angle = factor;
        m_slider_angle.value = factor;

        float sphere_radius = m_diameter * 0.5f;

        for(float theta = 0; theta < 2.0f * Mathf.PI; theta += m_angle * Mathf.Deg2Rad)
        {
            for (float phi = 0; phi < 2.0f * Mathf.PI; phi += m_angle * Mathf.Deg2Rad)
            {
                bool check = false;
                Vector3 point_sphere = new Vector3(sphere_radius / 2.0f * (Mathf.Cos(phi) + Mathf.Cos(theta)) + m_ball.position.x,
                                    sphere_radius / 2.0f * (Mathf.Sin(phi) + Mathf.Sin(theta)) + m_ball.position.y,
                                    sphere_radius * Mathf.Sin((phi - theta)/2.0f) + m_ball.position.z
                                    );



                for(int i = 0; i < m_lights.Count; i++)
                {
                    if((point_sphere - m_lights[i].transform.position).magnitude <= 0.0001f)
                    {
                        check = true;
                        break;
                    }
                }


                if(!check)
                {
                    Vector3 center_coord = m_ball.position;
                    Vector3 direction = point_sphere - center_coord;

                    GameObject light = Instantiate(m_light_model, point_sphere, Quaternion.identity, m_ball);
                    light.transform.forward = direction.normalized;

                    if(light.transform.localPosition.y <= -0.45f && on_off != false)
                    {
                        Destroy(light);
                        on_off = false;
                        continue;
                    }
                    Light l = light.GetComponent<Light>();
                    l.intensity = m_intensity;
                    l.spotAngle = m_hole_diameter;
                    m_lights.Add(light);
                    on_off = true;
                }

            }
        }

        m_ball.parent.rotation = Quaternion.identity;
        transform.eulerAngles = new Vector3(m_h_rot, 0, m_v_rot);
    }

    private void Make_Sphere()
    {
        int factor = (int)m_angle;

        // Rounds m_angle down to a whole divisor of 360: 7 becomes 6 (360 % 7 = 3, 360 % 6 = 0),
        // and 25 becomes 24. A value below 1 truncates to 0, and the modulo throws
        // DivideByZeroException.
        while (360 % factor > 0)
        {
            factor--;
        }

        m_angle = factor;
        m_slider_angle.value = factor;


        float sphere_radius = m_diameter * 0.5f;

        // Both angles step by twice m_angle; with m_angle 6 that is 12°, 30 values each and 900
        // candidates. Points are in world axes around m_ball.position, at radius 0.05.
        for (float theta = 0; theta < 2.0f * Mathf.PI; theta += (m_angle * 2) * Mathf.Deg2Rad)
        {
            for (float phi = 0; phi < 2.0f * Mathf.PI; phi += (m_angle * 2) * Mathf.Deg2Rad)
            {
                bool check = false;
                Vector3 point_sphere = new Vector3(sphere_radius * Mathf.Cos(theta) * Mathf.Sin(phi) + m_ball.position.x,
                                    sphere_radius * Mathf.Sin(theta) * Mathf.Sin(phi) + m_ball.position.y,
                                    sphere_radius * Mathf.Cos(phi) + m_ball.position.z
                                    );



                // Many candidates coincide: phi = 0 gives the same pole for every theta, and phi
                // past 180° can repeat a point reached from theta + 180°. Any candidate within
                // 0.0001 of an existing light is skipped.
                for (int i = 0; i < m_lights.Count; i++)
                {
                    if ((point_sphere - m_lights[i].transform.position).magnitude <= 0.0001f)
                    {
                        check = true;
                        break;
                    }
                }

                if (!check)
                {
                        Vector3 center_coord = m_ball.position;
                        Vector3 direction = point_sphere - center_coord;

                        GameObject light = Instantiate(m_light_model, point_sphere, Quaternion.identity, m_ball);
                        light.transform.forward = direction.normalized;
                        Light l = light.GetComponent<Light>();
                        l.intensity = m_intensity;
                        l.spotAngle = m_hole_diameter;
                        m_lights.Add(light);
                }

            }
        }

        m_ball.parent.rotation = Quaternion.identity;
        transform.rotation = m_last_rotation;
    }

    /// <summary>
    /// In sphere mode, aligns the sphere environment with m_shpere_example, then turns it a further
    /// 90° about its own x axis.
    /// </summary>
    private void OptimiseLights()
    {
        if(m_sphere_wall)
        {
            Quaternion _rot = m_shpere_example.rotation;
            m_sphere_environment.rotation = _rot;
            m_sphere_environment.Rotate(new Vector3(90, 0, 0));
        }
    }

    public void Apply()
    {
        m_apply = true;
    }

    public void Speed(float _speed)
    {
        m_speed = _speed;
    }

    public void Angle(int _value)
    {
        // Reads the angle from the chosen option's text; if parsing fails, TryParse writes 0 to
        // m_angle. It only takes effect at the next SetBall.
        float.TryParse(m_drop_angle.options[_value].text, out m_angle);
    }

    public void Intensity(float _intensity)
    {
        m_intensity = _intensity;
    }

    /// <summary>
    /// When on, the environment follows the camera eye, and assigning parent keeps its current
    /// world pose; when off, it is detached and put back at the world origin with no rotation.
    /// </summary>
    public void Enslavment()
    {
        m_enslavment = !m_enslavment;

        if(m_enslavment)
        {
            m_environment.parent = m_cam_eye;
        } else
        {
            m_environment.parent = null;
            m_environment.position = Vector3.zero;
            m_environment.rotation = Quaternion.identity;
        }
    }

    public void HoleDiameter(float _hole_diameter)
    {
        m_hole_diameter = _hole_diameter;
    }

    /// <summary>
    /// Moves this object to z = 0, records the mode and swaps which environment and canvas are
    /// active; in sphere mode, every light is reactivated.
    /// </summary>
    public void Sphere(bool value)
    {
        Vector3 pos = transform.position;
        pos.z = 0f;

        transform.position = pos;

        m_sphere_wall = value;
        if (m_sphere_wall)
        {
            m_cube_environment.gameObject.SetActive(false);
            m_sphere_environment.gameObject.SetActive(true);
            m_cubeCanvas.SetActive(false);
            m_sphereCanvas.SetActive(true);

            for(int i = 0; i < m_lights.Count; i++)
            {
                m_lights[i].SetActive(true);
            }
        }
        else if(!m_sphere_wall)
        {
            m_cube_environment.gameObject.SetActive(true);
            m_sphere_environment.gameObject.SetActive(false);
            m_cubeCanvas.SetActive(true);
            m_sphereCanvas.SetActive(false);
        }
    }

    /// <summary>
    /// Moves this object to z = -2; the panels shown follow the stored m_sphere_wall, and the
    /// argument is not read.
    /// </summary>
    public void Square(bool value)
    {
        Vector3 pos = transform.position;
        pos.z = -2f;

        transform.position = pos;

        if (m_sphere_wall)
        {
            m_cube_environment.gameObject.SetActive(false);
            m_sphere_environment.gameObject.SetActive(true);
            m_cubeCanvas.SetActive(false);
            m_sphereCanvas.SetActive(true);

            for (int i = 0; i < m_lights.Count; i++)
            {
                m_lights[i].SetActive(true);
            }
        }
        else if (!m_sphere_wall)
        {
            m_cube_environment.gameObject.SetActive(true);
            m_sphere_environment.gameObject.SetActive(false);
            m_cubeCanvas.SetActive(true);
            m_sphereCanvas.SetActive(false);
        }
    }

    public void FrontWall(float _value)
    {
        // Find searches only direct children by name, so the cube environment needs children named
        // Front, Right and Left; positions are set in world space.
        Transform wall = m_cube_environment.Find("Front");
        Vector3 pos = wall.position;
        pos.z = _value;

        wall.position = pos;
    }

    public void RightWall(float _value)
    {
        Transform wall = m_cube_environment.Find("Right");
        Vector3 pos = wall.position;
        pos.x = _value;

        wall.position = pos;
    }

    public void LeftWall(float _value)
    {
        Transform wall = m_cube_environment.Find("Left");
        Vector3 pos = wall.position;
        // Negated so that one slider value places the side walls symmetrically: 3 puts Right at x
        // = 3 and Left at x = -3.
        pos.x = -_value;

        wall.position = pos;
    }

    public void Reverse()
    {
        m_reverse *= -1.0f;
    }

    public void DisplayCorners()
    {
        m_display_corners = !m_display_corners;
        m_corners.SetActive(m_display_corners);
    }
}
