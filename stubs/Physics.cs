// Stand-in for the game engine's physics components: they hold and report the values the scripts
// and the example set; nothing is simulated here (the example plays the physics step).
namespace UnityEngine
{
    public enum ForceMode { Force, Impulse, Acceleration }

    public enum RigidbodyConstraints { None, FreezePositionX }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerOfMass;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        /// <summary>
        /// The forces and torques added so far, whatever their mode.
        /// </summary>
        public Vector3 force;
        public Vector3 torque;

        public void AddForce(Vector3 value, ForceMode mode = ForceMode.Force) => force += value;

        public void AddTorque(Vector3 value, ForceMode mode = ForceMode.Force) => torque += value;

        /// <summary>
        /// Bodies never sleep here.
        /// </summary>
        public void WakeUp() { }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider { }

    public struct WheelHit
    {
        public Vector3 point;
    }

    public struct WheelFrictionCurve
    {
        public float extremumSlip;
        public float asymptoteSlip;
        public float extremumValue;
        public float asymptoteValue;
        public float stiffness;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
    }

    public struct JointLimits
    {
        public float max;
    }

    /// <summary>
    /// rpm, isGrounded and the ground hit are set by the example's physics step.
    /// </summary>
    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        public float rpm;
        public bool isGrounded;
        public WheelHit hit;
        public float motorTorque;
        public float brakeTorque;
        public JointSpring suspensionSpring;
        public WheelFrictionCurve forwardFriction;

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = this.hit;
            return isGrounded;
        }
    }

    public class HingeJoint : Component
    {
        public JointSpring spring;
        public JointLimits limits;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    public class Collision
    {
        public ContactPoint[] contacts;
        public Vector3 relativeVelocity;
    }
}
