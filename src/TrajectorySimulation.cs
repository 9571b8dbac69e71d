using UnityEngine;

/// <summary>
/// The short aim guide drawn from a ball while it is aimed. Each frame it is enabled, it traces the
/// path the ball would take if fired now along its facing: the launch force over the mass, applied
/// for one physics step, then gravity times gravityMod, step by step until a circle of the ball's
/// radius would touch a solid collider or the point limit is reached. The points go to the line
/// renderer under the ball; disabling clears them.
/// </summary>
public class TrajectorySimulation : MonoBehaviour
{
    [HideInInspector] public float fireForce;
    [HideInInspector] public float mass = 1f;
    [HideInInspector] public float gravityMod = 1f;
    [HideInInspector] public float radius;

    [SerializeField] private int _maxPoints = 12;

    private LineRenderer _line;

    private void Awake()
    {
        _line = GetComponentInChildren<LineRenderer>(true);
    }

    private void OnDisable()
    {
        if (_line != null)
        {
            _line.positionCount = 0;
        }
    }

    private void LateUpdate()
    {
        if (_line == null || mass <= 0f)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;
        Vector2 position = transform.position;
        Vector2 velocity = (Vector2)transform.right * (fireForce / mass * dt);
        Vector2 gravity = Physics2D.gravity * gravityMod;

        _line.positionCount = _maxPoints;
        int count = 0;
        while (count < _maxPoints)
        {
            _line.SetPosition(count, position);
            count++;
            velocity += gravity * dt;
            position += velocity * dt;
            if (Touches(position))
            {
                break;
            }
        }

        _line.positionCount = count;
    }

    private bool Touches(Vector2 position)
    {
        foreach (Collider2D hit in Physics2D.OverlapCircleAll(position, radius))
        {
            if (!hit.isTrigger && !hit.transform.IsChildOf(transform))
            {
                return true;
            }
        }

        return false;
    }
}
