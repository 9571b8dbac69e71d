/*
 * Drives the Animator's "walkspeed" float from the object's vertical speed, with values clamped
 * into a set range.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ChangeAnimSpeedByVertSpeed : MonoBehaviour
{
    public float noMoveThreshold = 0.08f;
    public float minSpeed = 0.6f;
    public float maxSpeed = 2f;

    private Animator _animator;
    private float _prevY = float.MaxValue;
    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // `_prevY` starts at float.MaxValue, so the first frame only records the position.
        if (_prevY > 100000f)
        {
            _prevY = transform.position.y;
            return;
        }
        // The speed is positive when moving down. For example, |y| 0.05 becomes 0, 0.3 becomes
        // 0.6, and 3 becomes 2, keeping the sign each time.
        float y = (_prevY - transform.position.y) / Time.deltaTime;
        if (Mathf.Abs(y) < noMoveThreshold)
            y = 0;
        else if (Mathf.Abs(y) < minSpeed)
            y = minSpeed * Mathf.Sign(y);
        else if(Mathf.Abs(y) > maxSpeed)
            y = maxSpeed * Mathf.Sign(y);
        _animator.SetFloat("walkspeed", y);
        _prevY = transform.position.y;
    }
}
