using UnityEngine;

/// <summary>
/// Camera control around a target: the camera keeps its view and moves along it to stay
/// desiredDistance from the target. Reset returns to the pose and distance it had when it started.
/// </summary>
public class CameraPanZoomOrbit : MonoBehaviour
{
    public Transform target;
    public float desiredDistance;

    private float distance;
    private Vector3 startPosition;
    private Quaternion startRotation;
    private float startDistance;

    void Start()
    {
        startPosition = transform.position;
        startRotation = transform.rotation;
        startDistance = distance = desiredDistance = target != null ? Vector3.Distance(transform.position, target.position) : 0f;
    }

    void LateUpdate()
    {
        if (desiredDistance != distance)
        {
            // Zooming moves the camera back (or forward) along its view.
            transform.position -= transform.forward * (desiredDistance - distance);
            distance = desiredDistance;
        }
    }

    /// <summary>Back to the starting pose and distance.</summary>
    public void Reset()
    {
        transform.position = startPosition;
        transform.rotation = startRotation;
        distance = desiredDistance = startDistance;
    }
}
