/*
 * Holds a motion pose as four normalized values: pitch, roll and heave in -1..1 and surge in 0..1.
 * Values are clamped both when set and when read, so out-of-range serialized values still come
 * back in range. Poses can be built from raw numbers, copied, blended with Lerp, or measured from
 * a tracked transform against a base transform.
 */
using System;
using UnityEngine;

namespace LorreNix.PlatformPackage
{
    [Serializable]
    public class LogicalModifiers
    {
        [SerializeField]
        [Range(-1.0f, 1.0f)]
        private float pitch;
        
        [SerializeField]
        [Range(-1.0f, 1.0f)]
        private float roll;
        
        [SerializeField]
        [Range(-1.0f, 1.0f)]
        private float heave;
        
        [SerializeField]
        [Range(0.0f, 1.0f)]
        private float surge;

        public float Pitch { get { return Mathf.Clamp(pitch, -1f, 1f); } set { pitch = Mathf.Clamp(value, -1f, 1f); } }
        public float Roll { get { return Mathf.Clamp(roll, -1f, 1f); } set { roll = Mathf.Clamp(value, -1f, 1f); } }
        public float Heave { get { return Mathf.Clamp(heave, -1f, 1f); } set { heave = Mathf.Clamp(value, -1f, 1f); } }
        public float Surge { get { return Mathf.Clamp01(surge); } set { surge = Mathf.Clamp01(value); } }

        public LogicalModifiers(Transform localObject, Transform baseTransform)
        {
            Vector3 localVisuFor = new Vector3(localObject.forward.x, 0f, localObject.forward.z).normalized;
            Vector3 localVisuRi = new Vector3(localObject.right.x, 0f, localObject.right.z).normalized;

            // Tilt is the signed angle between an axis and its horizontal projection, scaled so
            // that 12 degrees reaches full range; for example, 6 degrees gives a magnitude of 0.5.
            // Heave is full at 0.075 units above the base and surge at 0.1 units ahead along world
            // z, while any position behind gives 0 surge.
            Pitch = -SignedAngle(localObject.forward, localVisuFor, localObject.right) / 12;
            Roll = SignedAngle(localObject.right, localVisuRi, localObject.forward) / 12;
            Heave = (localObject.position.y - baseTransform.position.y) / 0.075f;
            Surge = (localObject.position.z - baseTransform.position.z) / 0.1f;
        }

        public LogicalModifiers(float pitch, float roll, float heave)
        {
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
            Surge = 0f;
        }

        public LogicalModifiers(float pitch, float roll, float heave, float surge)
        {
            Pitch = pitch;
            Roll = roll;
            Heave = heave;
            Surge = surge;
        }

        public LogicalModifiers(LogicalModifiers other)
        {
            Pitch = other.Pitch;
            Roll = other.Roll;
            Heave = other.Heave;
            Surge = other.Surge;
        }

        private float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            // Projects both vectors onto the plane normal to axis. Parallel projections give 0;
            // otherwise the unsigned angle is negated when their cross product points away from
            // axis.
            Vector3 localFrom = ProjectPointOnPlane(Vector3.zero, axis, from);
            Vector3 localTo = ProjectPointOnPlane(Vector3.zero, axis, to);

            Vector3 cross = Vector3.Cross(localFrom, localTo);
            if (cross == Vector3.zero)
                return 0f;

            float angle = Vector3.Angle(localFrom, localTo);
            if (Vector3.Angle(cross, axis) > 90f)
                return -angle;

            return angle;
        }

        public static Vector3 ProjectPointOnPlane(Vector3 plane_origin, Vector3 plane_normal, Vector3 point)
        {
            Vector3 normalized = plane_normal.normalized;
            var dot = Vector3.Dot(point - plane_origin, normalized);
            return point - dot * normalized;
        }

        public static LogicalModifiers Lerp(LogicalModifiers a, LogicalModifiers b, float t)
        {
            // Mathf.Lerp clamps t to 0..1, so each component of the result lies between those of a
            // and b.
            return new LogicalModifiers(Mathf.Lerp(a.Pitch, b.Pitch, t), Mathf.Lerp(a.Roll, b.Roll, t), Mathf.Lerp(a.Heave, b.Heave, t), Mathf.Lerp(a.Surge, b.Surge, t));
        }

        public override string ToString()
        {
            // Prints the stored fields, not the clamped properties.
            return "MotionVR_LogicalModifiers { Pitch : " + pitch + ", Roll : " + roll + ", Heave : " + heave + ", Surge : " + surge + " }";
        }
    }
}
