/*
 * Moves the main camera to follow a target every frame, keeping it `_offset` above the target but
 * never below the boss icon. OnEnable records where the camera started, and `_lockY` is checked
 * against that height. POSITIVE blocks moves above the start, NEGATIVE blocks moves below it, and
 * ALL stops following.
 */
using UnityEngine;

public class CameraFollowPoint : MonoBehaviour
{
    [Header("This script is enabled externally by MapController. Don't delete.")]
    [SerializeField]
    private Transform _targetTransform;
    [SerializeField]
    private Transform _bossIconTransform;
    public enum MovementLock { NONE, POSITIVE, NEGATIVE, ALL }
    [SerializeField]
    private MovementLock _lockY;
    [SerializeField]
    private float _offset = 3;

    private Vector3 _initialPos = Vector3.zero;

    public Transform targetTransform { get { return _targetTransform; } }
    public Transform bossIconTransform { get { return _bossIconTransform; } }
    public float yOffset { get { return _offset; } }

    private void OnEnable()
    {
        _initialPos = Camera.main.transform.position;
    }

    void Update()
    {
        if (_targetTransform && _lockY != MovementLock.ALL)
        {
            Vector3 newPos = Camera.main.transform.position;
            newPos.x = _targetTransform.position.x;
            newPos.y = _targetTransform.position.y + _offset;

            // limit newPos to after boss node
            if (newPos.y < _bossIconTransform.position.y) newPos.y = _bossIconTransform.position.y;

            // A blocked move skips the whole update, so x stays where it was for that frame too.
            if (newPos.y > _initialPos.y && _lockY == MovementLock.POSITIVE) return;
            if (newPos.y < _initialPos.y && _lockY == MovementLock.NEGATIVE) return;

            Camera.main.transform.position = newPos;
        }
    }
}
