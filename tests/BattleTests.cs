using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.StatusEffects;
using Cruciball;
using Host;
using Relics;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The fighting side of a battle as the host builds it: the player at 100 health on the left,
    /// six slots two units apart from x = -4 to x = 6, enemies made from the host's prefabs, and a
    /// projectile orb dealing 5 a peg and 8 a crit peg.
    /// </summary>
    public class BattleTests : HostTest
    {
        private RelicManager _relics;
        private CruciballManager _cruciball;
        private FloatVariable _health;
        private PlayerHealthController _player;
        private PlayerStatusEffectController _playerStatus;
        private AttackManager _attackManager;
        private EnemyManager _enemyManager;
        private GameObject _orbPrefab;
        private readonly List<Enemy> _destroyed = new List<Enemy>();

        [Theory]
        [InlineData(new[] { 1f, 2f, 0.5f }, 1f, 0, 0, 18f)]  // each peg rounded up on its own: 5 + 10 + 3
        [InlineData(new[] { 1f, 1f, 1f }, 1f, 0, 1, 24f)]    // a crit makes every peg a crit peg
        [InlineData(new[] { 1f, 1f, 1f }, 1.25f, 2, 1, 32f)] // the bonus is added before the multiplier, then floored
        public void AttackDamageIsThePegsAtTheirRatePlusTheBonusTimesTheMultiplier(float[] pegs, float multiplier, int bonus, int crits, float expected)
        {
            BuildField();
            ReadyOrb();
            Assert.Equal(expected, _attackManager.GetCurrentDamage(pegs, multiplier, bonus, crits));
        }

        [Fact]
        public void AShotThroughBallwarkHurtsByWhatIsLeftAndAKillingShotDestroysTheEnemy()
        {
            BuildField(Starter(EnemyPrefab("Slime", 20f), 2));
            Enemy slime = _enemyManager.Enemies.Single();
            slime.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 10));

            Shoot(slime, 5);
            Assert.Equal(5f, slime.CurrentHealth);
            Assert.False(slime.HasEffect(StatusEffectType.Ballwark));
            Assert.Empty(_destroyed);

            Shoot(slime, 2);
            Assert.Equal(0f, slime.CurrentHealth);
            Assert.Equal(new[] { slime }, _destroyed);
            Assert.False(_attackManager.IsAttacking());
        }

        [Fact]
        public void OnItsTurnAnEnemyStepsUpAndItsMeleeHitGoesThroughThePlayersBallwark()
        {
            BuildField(Starter(EnemyPrefab("Slime", 30f), 1));
            Enemy slime = _enemyManager.Enemies.Single();
            _playerStatus.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 5));

            _enemyManager.TakeTurns();
            Assert.True(_enemyManager.EnemiesActing);
            Run("wait 3");

            Assert.False(_enemyManager.EnemiesActing);
            Assert.Equal(-4f, slime.transform.position.x);
            Assert.Equal(97f, _health.Value);
            Assert.Equal(0, _playerStatus.EffectStrength(StatusEffectType.Ballwark));
        }

        [Fact]
        public void PoisonHurtsEachTickAndWearsOff()
        {
            BuildField(Starter(EnemyPrefab("Slime", 100f), 3));
            Enemy slime = _enemyManager.Enemies.Single();
            slime.ApplyStatusEffect(new StatusEffect(StatusEffectType.Poison, 2));

            _enemyManager.TickStatusEffects();
            Assert.Equal(80f, slime.CurrentHealth);
            Assert.Equal(1, slime.GetEffectIntensity(StatusEffectType.Poison));
            Run("wait 2");

            _enemyManager.TickStatusEffects();
            Assert.Equal(70f, slime.CurrentHealth);
            Assert.False(slime.HasEffect(StatusEffectType.Poison));
        }

        private void BuildField(params StarterSpawn[] starters)
        {
            Host.Boot();
            // The field is built over the title screen: the battle's camera takes the place of its camera.
            Object.DestroyImmediate(Camera.main.gameObject);
            _relics = ScriptableObject.CreateInstance<RelicManager>();
            _cruciball = ScriptableObject.CreateInstance<CruciballManager>();
            StatusEffectData statusEffectData = BattleFieldBuilder.StatusEffectData();
            BattleFieldBuilder.MainCamera();

            _health = ScriptableObject.CreateInstance<FloatVariable>();
            _health.Set(100f);
            FloatVariable maxHealth = ScriptableObject.CreateInstance<FloatVariable>();
            maxHealth.Set(100f);
            _player = BattleFieldBuilder.Player(new Vector3(-6f, 0f, 0f), _health, maxHealth, _relics, _cruciball);
            _playerStatus = _player.GetComponent<PlayerStatusEffectController>();
            _playerStatus.Init(null, _relics, statusEffectData, null);

            GameObject battle = BattleFieldBuilder.BattleObject();
            _attackManager = battle.GetComponent<AttackManager>();
            _enemyManager = battle.GetComponent<EnemyManager>();
            Enemy.OnEnemyDestroyed = enemy => _destroyed.Add(enemy);
            _enemyManager.Initialize(new Vector2(-6f, 0.5f), new Vector3(6f, 0f, 0f), 6, starters.ToList(), statusEffectData, _relics);
            _orbPrefab = BattleFieldBuilder.ProjectileOrbPrefab("Dagger", 5f, 8f);
            Run("wait 0.1");
        }

        /// <summary>An enemy that hits for 8 in melee and 2 at range.</summary>
        private GameObject EnemyPrefab(string name, float health)
        {
            return BattleFieldBuilder.EnemyPrefab(name, health, 8f, 2f, ScriptableObject.CreateInstance<EnemyAttack>(), _cruciball);
        }

        private static StarterSpawn Starter(GameObject prefab, int slot)
        {
            return new StarterSpawn { enemyPrefab = prefab, slotIndex = slot };
        }

        /// <summary>A fresh copy of the orb, readied for the attack as the battle readies a drawn orb.</summary>
        private Attack ReadyOrb()
        {
            Attack orb = Object.Instantiate(_orbPrefab).GetComponent<Attack>();
            _attackManager.Initialize(orb, _enemyManager, null);
            orb.Initialize(_player.transform.position, _attackManager, _relics, null, _cruciball, _player, _playerStatus);
            return orb;
        }

        /// <summary>The orb's attack on the target with that many plain pegs hit, played to its end.</summary>
        private void Shoot(Enemy target, int pegs)
        {
            ReadyOrb();
            _attackManager.Attack(target, Enumerable.Repeat(1f, pegs).ToArray(), 1f, 0);
            Assert.True(_attackManager.IsAttacking());
            Run("wait 3");
        }
    }
}
