/*
 * Each frame, turns the object to face its rigidbody's velocity unless SpinOnly is set. If a
 * SpinComponent is assigned, it also spins that transform about the local axis chosen by
 * RotationAxis, at SpinSpeed degrees per second.
 */
using UnityEngine;

public class FaceVelocity : MonoBehaviour
{
    public bool SpinOnly = false;
    public ERotationAxis RotationAxis = ERotationAxis.Z;
    public Transform SpinComponent;
    public float SpinSpeed = 180;
    
    Vector3 SpinRotation;
    Rigidbody RigidbodyComponent;
    
    // Use this for initialization
    void Start()
    {
        RigidbodyComponent = GetComponent<Rigidbody>();
        // The random start angle goes on Z whatever RotationAxis is, so an X or Y spin keeps a
        // fixed random Z tilt.
        SpinRotation.z = UnityEngine.Random.value * 360.0f;
    }
    
    // Update is called once per frame
    void Update()
    {
        if (!SpinOnly)
        {
            Quaternion NewRotation = transform.rotation;
            NewRotation.SetLookRotation(RigidbodyComponent.velocity);
            transform.rotation = NewRotation;
        }
        
        if (SpinComponent != null)
        {
            switch (RotationAxis)
            {
            case ERotationAxis.X:
                SpinRotation.x += Time.deltaTime * SpinSpeed;
                break;
            case ERotationAxis.Y:
                SpinRotation.y += Time.deltaTime * SpinSpeed;
                break;
            case ERotationAxis.Z:
                SpinRotation.z += Time.deltaTime * SpinSpeed;
                break;
            }
            // Set from the accumulated angles rather than added to the current rotation; e.g.
            // SpinSpeed 180 at 60 fps grows the angle by 3 degrees a frame.
            SpinComponent.localRotation = Quaternion.Euler(SpinRotation);
        }
    }
    
    public enum ERotationAxis
    {
        X,
        Y,
        Z
    }
}
