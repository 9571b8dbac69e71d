// The host's account of a battle, as a person watching it would tell it: the orb drawn, the shot,
// each peg hit with the damage count it shows, the ball leaving the board, the enemies' and the
// player's health and status effects, the gold, the target, the battle's state, the rewards. It
// watches the game's events and the numbers on screen, and prints a line when something changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.StatusEffects;
using Currency;
using TMPro;
using UnityEngine;

namespace Host
{
    public class BattleReport : MonoBehaviour
    {
        /// <summary>The lines printed since the battle scene was built (tests read them).</summary>
        public static readonly List<string> Lines = new List<string>();

        private BattleController _battle;
        private EnemyManager _enemies;
        private TargetingManager _targeting;
        private PlayerHealthController _player;
        private PlayerStatusEffectController _playerStatus;
        private TMP_Text _damageText;
        private GameObject _rewards;
        private LineRenderer _aimLine;
        /// <summary>
        /// The last aim preview line printed, or null while the aim line is hidden or empty.
        /// </summary>
        private string _aim;
        /// <summary>
        /// The last health and effects text printed for each enemy; an enemy not yet in here is
        /// always printed once.
        /// </summary>
        private readonly Dictionary<Enemy, string> _enemyState = new Dictionary<Enemy, string>();
        /// <summary>
        /// Bombs already reported as lit; a bomb leaves the set when it is no longer lit, so
        /// lighting it again prints again.
        /// </summary>
        private readonly HashSet<Bomb> _litBombs = new HashSet<Bomb>();
        /// <summary>
        /// Balls whose departure was already printed, so each ball prints that line only once.
        /// </summary>
        private readonly HashSet<PachinkoBall> _goneBalls = new HashSet<PachinkoBall>();
        private string _state;
        private string _playerState;
        /// <summary>
        /// Starts at -1, so the first frame prints the gold unless the gold is -1 itself.
        /// </summary>
        private int _gold = -1;
        private Enemy _target;
        /// <summary>
        /// Starts false, so the rewards line prints only when the rewards canvas turns active.
        /// </summary>
        private bool _rewardsShown;

        private void Awake()
        {
            // Each new report starts a fresh log.
            Lines.Clear();
            _battle = FindObjectOfType<BattleController>();
            _enemies = _battle.GetComponent<EnemyManager>();
            _targeting = _battle.GetComponent<TargetingManager>();
            _player = FindObjectOfType<PlayerHealthController>();
            _playerStatus = _player.GetComponent<PlayerStatusEffectController>();
            // The damage count text must be a child named DamageCount under the battle object.
            _damageText = _battle.transform.Find("DamageCount").GetComponent<TMP_Text>();
            // Passing true lets the lookup find the post-battle controller even while its object
            // is inactive.
            _rewards = FindObjectOfType<PostBattleController>(true).upgradeOptionsCanvas;
            _aimLine = FindObjectOfType<PredictionManager>().GetComponent<LineRenderer>();
        }

        private void OnEnable()
        {
            // These are static events, so they outlive this object; OnDisable removes every
            // handler added here, so a disabled or destroyed report gets no more calls.
            DeckManager.onBallDrawn += OrbDrawn;
            PachinkoBall.OnShotFired += ShotFired;
            PachinkoBall.OnPachinkoBallDestroyed += BallGone;
            Peg.OnPegActivated += PegHit;
            BattleController.onCriticalHitActivated += Crit;
            BattleController.OnOrbDiscarded += Discarded;
            BattleController.OnReloadStarted += Reloaded;
            BattleController.OnBombDetonated += BombDetonated;
            BattleController.OnVictory += Victory;
            PlayerHealthController.OnHealthDepleted += Defeat;
            Enemy.OnEnemyAttack += EnemyAttack;
            SlotTrigger.onSlotTriggerActivated += SlotReached;
        }

        private void OnDisable()
        {
            DeckManager.onBallDrawn -= OrbDrawn;
            PachinkoBall.OnShotFired -= ShotFired;
            PachinkoBall.OnPachinkoBallDestroyed -= BallGone;
            Peg.OnPegActivated -= PegHit;
            BattleController.onCriticalHitActivated -= Crit;
            BattleController.OnOrbDiscarded -= Discarded;
            BattleController.OnReloadStarted -= Reloaded;
            BattleController.OnBombDetonated -= BombDetonated;
            BattleController.OnVictory -= Victory;
            PlayerHealthController.OnHealthDepleted -= Defeat;
            Enemy.OnEnemyAttack -= EnemyAttack;
            SlotTrigger.onSlotTriggerActivated -= SlotReached;
        }

        /// <summary>
        /// Every report line goes through here, so the test list and the console always hold the
        /// same lines.
        /// </summary>
        public static void Print(string line)
        {
            Lines.Add(line);
            Console.Out.WriteLine(line);
        }

        /// <summary>
        /// Runs after the frame's updates. Each reading is compared with the last one printed, and
        /// a line prints only when it differs.
        /// </summary>
        private void LateUpdate()
        {
            // An enum name such as A_B prints as "battle: a b".
            string state = BattleController.CurrentBattleState.ToString().ToLowerInvariant().Replace('_', ' ');
            if (state != _state)
            {
                _state = state;
                Print("battle: " + state);
            }

            // The aim preview: where the line the aimed ball would follow ends.
            string aim = _aimLine.enabled && _aimLine.positionCount > 0
                ? "aim preview: " + _aimLine.positionCount + " points, ends at " + Vector(_aimLine.GetPosition(_aimLine.positionCount - 1))
                : null;
            // When the line hides, _aim is reset without printing, so the next preview prints even
            // if it ends at the same point.
            if (aim != _aim)
            {
                _aim = aim;
                if (aim != null) Print(aim);
            }

            // A bomb hit once is lit (its animator's "Lit"); the second hit sets it off.
            foreach (Bomb bomb in _battle.GetComponentsInChildren<Bomb>())
            {
                Animator animator = bomb.GetComponent<Animator>();
                bool lit = animator != null && animator.GetBool("Lit");
                // HashSet.Add returns false for a bomb already in the set, so only the change to
                // lit prints.
                if (lit && _litBombs.Add(bomb)) Print("bomb lit: " + bomb.name);
                else if (!lit) _litBombs.Remove(bomb);
            }

            foreach (Enemy enemy in _enemies.Enemies)
            {
                // Unity's == also treats a destroyed enemy as null, so destroyed enemies are
                // skipped.
                if (enemy == null) continue;
                // For example, 12.5 of 30 HP with poison 2 gives "12.5/30 HP, poison 2".
                string now = Health(enemy.CurrentHealth, enemy.maxHealth) + Effects(enemy.StatusEffects);
                if (!_enemyState.TryGetValue(enemy, out string before) || before != now)
                {
                    _enemyState[enemy] = now;
                    Print(Name(enemy) + " " + now);
                }
            }

            // The player's effects are rebuilt every frame by asking the strength of each effect
            // type, leaving out None and any type with strength 0.
            var effects = new List<StatusEffect>();
            foreach (StatusEffectType type in Enum.GetValues(typeof(StatusEffectType)))
            {
                int strength = _playerStatus.EffectStrength(type);
                if (type != StatusEffectType.None && strength != 0) effects.Add(new StatusEffect(type, strength));
            }
            string player = Health(_player.CurrentHealth, _player.MaxHealth) + Effects(effects);
            if (player != _playerState)
            {
                _playerState = player;
                Print("player " + player);
            }

            int gold = CurrencyManager.Instance.GoldAmount;
            if (gold != _gold)
            {
                _gold = gold;
                Print("gold " + gold);
            }

            Enemy target = _targeting.currentTarget;
            // A change to no target updates the field without printing.
            if (target != _target)
            {
                _target = target;
                if (target != null) Print("target: " + Name(target));
            }

            if (_rewards.activeInHierarchy != _rewardsShown)
            {
                _rewardsShown = _rewards.activeInHierarchy;
                if (_rewardsShown) Print("rewards: heal, upgrade, add an orb, or skip");
            }
        }

        private void OrbDrawn(GameObject orb)
        {
            // Uses the attack's name with its level if the orb has an Attack, and otherwise the
            // cleaned object name; the count is the shuffled deck's size when the event arrives.
            Attack attack = orb.GetComponent<Attack>();
            Print("orb drawn: " + (attack != null ? attack.GetNameWithLevel() : Clean(orb.name)) + ", " +
                  GameAssets.DeckManager.shuffledDeck.Count + " left in the deck");
        }

        private void ShotFired(Vector2 aim)
        {
            Print((_battle.IsNavigating() ? "navigation shot fired toward " : "shot fired toward ") + Vector(aim));
        }

        private void PegHit(Peg.PegType type, Peg peg)
        {
            // Ignores null pegs and pegs that are not under the battle object.
            if (peg == null || peg.GetComponentInParent<BattleController>() == null) return;
            string kind = type.ToString().ToLowerInvariant();
            // RESET pegs are reported as "refresh".
            if (type == Peg.PegType.RESET) kind = "refresh";
            string line = kind + " peg hit: " + peg.name;
            // A bomb peg reports its explosion instead of damage; other pegs add the damage text
            // only while that text's object is active.
            if (type == Peg.PegType.BOMB) line += ", the bomb goes off";
            else if (_damageText.gameObject.activeSelf) line += ", damage " + _damageText.text;
            Print(line);
        }

        private void Crit() => Print("critical hit");

        private void SlotReached(int index) => Print("the ball falls into slot " + index);

        // The deck's waiting copies end with the battle too, but never were on the board.
        private void BallGone(PachinkoBall ball)
        {
            // Dummy balls and balls still inside the deck's orb container are skipped, and the set
            // keeps a repeated event from printing twice.
            if (!ball.IsDummy && ball.GetComponentInParent<Data.Deck.BattleDeckOrbContainer>() == null && _goneBalls.Add(ball)) Print("the ball left the board");
        }

        private void Discarded() => Print("orb discarded");

        private void Reloaded() => Print("reload: the deck is shuffled again");

        private void BombDetonated() => Print("a bomb explodes on the enemies");

        private void Victory() => Print("victory");

        private void Defeat() => Print("the player is defeated: game over");

        private void EnemyAttack(float damage, Enemy enemy, PlayerHealthController.DamageSource source)
        {
            // The damage goes through Number, so 7.5 prints as "7.5" and 7 as "7".
            Print(Name(enemy) + " attacks for " + Number(damage));
        }

        private static string Health(float current, float max) => Number(current) + "/" + Number(max) + " HP";

        /// <summary>
        /// Effects with intensity 0 are dropped. The result starts with ", " so it can follow the
        /// health text, and it is empty when no effect is left.
        /// </summary>
        private static string Effects(IEnumerable<StatusEffect> effects)
        {
            var parts = new List<string>();
            foreach (StatusEffect effect in effects)
                if (effect.Intensity != 0) parts.Add(effect.EffectType.ToString().ToLowerInvariant() + " " + effect.Intensity);
            return parts.Count > 0 ? ", " + string.Join(", ", parts) : "";
        }

        private static string Name(Component c) => Clean(c.name);

        /// <summary>
        /// Removes every "(Clone)" and trims, so "Peg (Clone)" becomes "Peg".
        /// </summary>
        private static string Clean(string name) => name.Replace("(Clone)", "").Trim();

        /// <summary>
        /// Rounds to at most two decimals with no trailing zeros, always with a dot: 3.456 gives
        /// "3.46" and 4 gives "4".
        /// </summary>
        private static string Number(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        private static string Vector(Vector2 v) => "(" + Number(v.x) + ", " + Number(v.y) + ")";
    }
}
