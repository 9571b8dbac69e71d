using UnityEngine;

/// <summary>
/// On the main camera: remembers where the camera starts and puts it back after a shake.
/// </summary>
public class ReturnCameraToDefaultPos : MonoBehaviour
{
    private Vector3 _defaultPosition;

    private void Awake()
    {
        _defaultPosition = transform.position;
    }

    public void ReturnToDefault()
    {
        transform.position = _defaultPosition;
    }
}
