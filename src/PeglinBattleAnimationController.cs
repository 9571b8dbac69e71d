using Battle.Attacks;
using Battle.Enemies;
using UnityEngine;

/// <summary>
/// The player's animations in battle. It plays the attack that AttackManager announces and the
/// bomb lob, and its animation events raise OnFirePoint (the attack leaves the player) and
/// OnLobPoint (the bombs leave the player), which the battle waits on. When the animator has no
/// such trigger the point is raised at once, so the battle never waits on an animation that
/// cannot play.
/// </summary>
[RequireComponent(typeof(Animator))]
public class PeglinBattleAnimationController : MonoBehaviour
{
    public delegate void FirePoint();
    public delegate void LobPoint();

    public static FirePoint OnFirePoint;
    public static LobPoint OnLobPoint;

    [SerializeField] private string _lobTrigger = "lob";

    [Tooltip("Set while the player is inside the slime boss: bombs are then thrown short.")]
    public bool EatenBySlimeBoss;

    private Animator _animator;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        AttackManager.OnAttackPerformed += PlayAttack;
        BattleController.OnBombThrown += PlayLob;
    }

    private void OnDisable()
    {
        AttackManager.OnAttackPerformed -= PlayAttack;
        BattleController.OnBombThrown -= PlayLob;
    }

    private void PlayAttack(string trigger)
    {
        if (AnimatorUtils.HasParameter(_animator, trigger))
        {
            _animator.SetTrigger(trigger);
        }
        else
        {
            AttackFirePoint();
        }
    }

    private void PlayLob()
    {
        if (AnimatorUtils.HasParameter(_animator, _lobTrigger))
        {
            _animator.SetTrigger(_lobTrigger);
        }
        else
        {
            BombLobPoint();
        }
    }

    /// <summary>Animation event of the attack clips.</summary>
    public void AttackFirePoint()
    {
        OnFirePoint?.Invoke();
    }

    /// <summary>Animation event of the lob clip.</summary>
    public void BombLobPoint()
    {
        OnLobPoint?.Invoke();
    }
}
