using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    Rigidbody m_Rigidbody;

    public float acceleration;
    public Renderer motionVectorRenderer;

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raised from Unity's default cap of 7 rad/s so the wheel can spin fast enough to show the
        // blur.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.UpArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0f, 0f), ForceMode.Acceleration);
        else if (Input.GetKey(KeyCode.DownArrow))
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0f, 0f), ForceMode.Acceleration);

        // Motion blur is tied to the recorded speed as it's one of the most efficient way of faking
        // fast motion blur. Because our camera is moving pretty fast in the example scene we also
        // need to alter our per-object velocity accordingly. Ultimately what we want is to get a
        // similar effect as what we get when using the MotionBlurComponent (i.e. full screen motion
        // blur).
        float newSpeed = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
        {
            // Forward spin is negative x, so the sign is flipped. Dividing by 100 and clamping
            // gives at most ±0.25, which is reached at 25 rad/s.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(newSpeed, -0.25f, 0.25f));
        }
    }
}
