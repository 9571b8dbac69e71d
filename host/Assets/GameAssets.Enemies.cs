// The enemy catalogue: the enemy kinds beyond the battle's three (walkers, flyers, stationary
// shooters, a shield bearer, support enemies, the ballista and the demon wall with its fodder)
// and the battles that hold them: a cave battle in the random pool, a siege as the elite, and the
// demon wall behind a node of the castle's map; the cave's bomber also comes as the map's easy
// battles' wave. Each enemy is built on the battle's enemy prefab (body, targeting marker, health
// bar, status icons) with its own kind and behaviours.
using Battle;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.Enemies.Behaviours;
using Battle.Enemies.StatusEffects;
using Battle.EnemyBehaviours;
using Battle.StatusEffects;
using Data;
using Peglin.Achievements;
using PeglinUtils.Locators;
using Relics;
using TMPro;
using UnityEngine;

namespace Host
{
    public static partial class GameAssets
    {
        /// <summary>Bats, a bomber and a crossbowman: the second of the random battles.</summary>
        public static MapDataBattle CaveBattle { get; private set; }
        /// <summary>The ballista with a shield bearer and a drummer: the elite battle.</summary>
        public static MapDataBattle SiegeBattle { get; private set; }
        /// <summary>The demon wall, its fodder and a warden: the battle of the castle's wall node.</summary>
        public static MapDataBattle DemonWallBattle { get; private set; }

        static partial void CreateEnemyCatalog()
        {
            GameObject bomber = Bomber();
            CaveBattle = Battle("CaveBattle", 5,
                Flying(Bat(), 2), Flying(Bat(), 4), Starter(bomber, 3), Stationary(Crossbowman(), 8.6f));
            SiegeBattle = Battle("SiegeBattle", 8,
                Stationary(Ballista(), 8.6f), Starter(ShieldKnight(), 1), Starter(Drummer(), 4));
            SiegeBattle.grantedRelicRarity = RelicRarity.RARE;
            GameObject fodder = Fodder();
            DemonWallBattle = Battle("DemonWallBattle", 10,
                Starter(fodder, 1), Starter(fodder, 3), Starter(DemonWall(), 5), Stationary(Warden(), 8.6f));
            DemonWallBattle.grantedRelicRarity = RelicRarity.RARE;
            // The first-turn kill of the brick boss (the demon wall) is watched from the battle.
            GameObject achievement = GameObject.CreateAsset("BrickBossAchievement");
            achievement.AddComponent<BrickBossSpawnFirstTurnDeathAchievement>();
            DemonWallBattle.battleDoodads = new[] { achievement };

            // The map's pools: the second random battle and the elite are these (the first random
            // battle keeps the battle's harder fight).
            RandomBattles[1] = CaveBattle;
            EliteBattles[0] = SiegeBattle;
            // The map's easy battles: a bomber comes on the second turn (the first is turn 0).
            var wave = new WaveGroup { waveData = { new WaveGroup.WaveData { turnNumber = 1, spawnData = { enemyPrefab = bomber } } } };
            foreach (MapDataBattle battle in EasyBattles) battle.waveGroups = new[] { wave };
        }

        #region Enemies

        /// <summary>
        /// A flyer that drops to the ground row and climbs back on alternate turns, spitting from
        /// afar; its wings bob. Bats together take turns charging their spit.
        /// </summary>
        private static GameObject Bat()
        {
            GameObject go = CatalogEnemy<AlternateFlyingEnemy>("Bat", 12f, 3f, 2f, Enemy.EnemyType.Beast | Enemy.EnemyType.Flying);
            AlternateFlyingEnemy bat = go.GetComponent<AlternateFlyingEnemy>();
            bat.IsFlying = true;
            bat.IsOnlyRanged = true;
            bat.MoveSpeed = 4f;
            bat.AttackChargeLength = 1;
            bat.Projectile = ArrowPrefab();
            Parameters(go, ("charge", AnimatorControllerParameterType.Bool), ("charge_count", AnimatorControllerParameterType.Int));
            go.AddComponent<DelayShotByEnemyCount>();
            GameObject wings = go.CreateChild("Wings");
            wings.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            SinMoveTween bob = wings.AddComponent<SinMoveTween>();
            bob.moveHeight = 0.3f;
            bob.topToBottomDuration = 0.5f;
            return go;
        }

        /// <summary>A walker that keeps three slots off and lobs bombs that rig one on the board; the player's bombs only make it stronger.</summary>
        private static GameObject Bomber()
        {
            GameObject go = CatalogEnemy<WalkEnemy>("Bomber", 24f, 4f, 5f, Enemy.EnemyType.Humanoid);
            WalkEnemy bomber = go.GetComponent<WalkEnemy>();
            bomber.RangeOverMelee = true;
            bomber.AttackRange = 3;
            bomber.Set("_enemyAttack", Attack("BomberAttack", 3));
            GameObject bomb = GameObject.CreateAsset("LobbedBomb");
            bomb.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            ArcingProjectile arc = bomb.AddComponent<ArcingProjectile>();
            arc.ArcHeight = 2f;
            arc.Speed = 6f;
            arc.MaxFlightTime = 1.2f;
            arc.appliedStatusEffects = new[] { new StatusEffect(StatusEffectType.Rigged, 1) };
            bomber.Projectile = bomb;
            go.AddComponent<EnemyAddStrengthOnBombDetonate>();
            Walker(go);
            return go;
        }

        /// <summary>A crossbowman behind the rows who never moves; its mirrored shield sends part of each shot back.</summary>
        private static GameObject Crossbowman()
        {
            GameObject go = CatalogEnemy<StationaryEnemy>("Crossbowman", 18f, 3f, 4f, Enemy.EnemyType.Humanoid);
            Enemy crossbowman = go.GetComponent<Enemy>();
            crossbowman.IsOnlyRanged = true;
            GameObject bolt = GameObject.CreateAsset("CrossbowBolt");
            bolt.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            AimedProjectile aimed = bolt.AddComponent<AimedProjectile>();
            aimed.Speed = 12f;
            aimed.FiringOffset = new Vector3(0f, 0.3f, 0f);
            aimed.appliedStatusEffects = new StatusEffect[0];
            crossbowman.Projectile = bolt;
            go.AddComponent<EnemyReflectProjectile>().reflectIncrease = 5;
            return go;
        }

        /// <summary>
        /// The siege engine at the back, worked by three knights who shout before it fires. Its bolt
        /// hurts every enemy it flies through; its armour caps each hit; the siege is won when it
        /// falls.
        /// </summary>
        private static GameObject Ballista()
        {
            GameObject go = CatalogEnemy<BallistaBoss>("Ballista", 90f, 0f, 6f, Enemy.EnemyType.Material | Enemy.EnemyType.Miniboss, false);
            BallistaBoss ballista = go.GetComponent<BallistaBoss>();
            ballista.IsOnlyRanged = true;
            ballista.ProjectileStartOffset = new Vector3(-1f, 0f, 0f);
            GameObject bolt = GameObject.CreateAsset("BallistaBolt");
            bolt.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            bolt.AddComponent<BoxCollider2D>().isTrigger = true;
            bolt.AddComponent<Rigidbody2D>().isKinematic = true;
            StraightProjectile flight = bolt.AddComponent<StraightProjectile>();
            flight.Speed = 10f;
            flight.FiringOffset = Vector3.zero;
            flight.appliedStatusEffects = new StatusEffect[0];
            bolt.AddComponent<DamagesEnemyOnTrigger>();
            ballista.Projectile = bolt;
            ballista.LadderKnight = Knight(go, "LadderKnight", -0.6f);
            ballista.FloorKnight = Knight(go, "FloorKnight", -1.2f);
            Emoter(ballista.FloorKnight.gameObject);
            ballista.ArcherKnight = Knight(go, "ArcherKnight", 0.6f);
            Emoter(ballista.ArcherKnight.gameObject);
            go.AddComponent<LimitDamageTaken>().damageLimit = 25f;
            go.AddComponent<WinWhenDestroyed>();
            go.AddComponent<SpawnAchievementUnlockerForBattleEnd>().AchievementToUnlock = AchievementData.AchievementId.DEFEAT_BALLISTA_BOSS;
            return go;
        }

        /// <summary>One of the ballista's crew: an animator that attacks and dies with it.</summary>
        private static Animator Knight(GameObject ballista, string name, float x)
        {
            GameObject go = ballista.CreateChild(name);
            go.transform.localPosition = new Vector3(x, 0f, 0f);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            RuntimeAnimatorController clips = new RuntimeAnimatorController();
            clips.AddState("idle", new AnimationClip { length = 1f, isLooping = true });
            clips.AddState("attack", new AnimationClip { length = 0.4f }, "idle");
            clips.AddState("death", new AnimationClip { length = 0.5f });
            clips.AddParameter("attack", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("death", AnimatorControllerParameterType.Trigger);
            Animator animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = clips;
            return animator;
        }

        /// <summary>
        /// A knight carrying a barricade before it (an enemy of its own, marked as a part of the
        /// knight): shots and bombs meet the barricade first, which is hidden once broken. Armoured
        /// against poison; blindness never spoils its swing.
        /// </summary>
        private static GameObject ShieldKnight()
        {
            GameObject go = CatalogEnemy<ShieldEnemy>("ShieldKnight", 30f, 7f, 0f, Enemy.EnemyType.Humanoid);
            ShieldEnemy knight = go.GetComponent<ShieldEnemy>();
            StatusEffectImmunity immunity = ScriptableObject.CreateInstance<StatusEffectImmunity>();
            immunity.name = "PoisonImmunity";
            immunity.Immunities = new[] { StatusEffectType.Poison };
            knight.Set("_statusEffectImmunities", immunity);
            go.AddComponent<MeleeAttackImmuneToBlind>();
            Parameters(go, ("ballista_hit", AnimatorControllerParameterType.Bool));

            GameObject barricade = CatalogEnemy<BarricadeEnemy>("Barricade", 20f, 0f, 0f, Enemy.EnemyType.Material);
            barricade.GetComponent<BarricadeEnemy>().bombDamageMod = 0.5f;
            barricade.transform.SetParent(go.transform, false);
            barricade.transform.localPosition = new Vector3(-0.7f, 0f, 0f);
            knight.shield = barricade.GetComponent<BarricadeEnemy>();
            return go;
        }

        /// <summary>A drummer who rouses its allies (Strength) instead of attacking, and passes its Strength on when it dies.</summary>
        private static GameObject Drummer()
        {
            GameObject go = CatalogEnemy<Enemy>("Drummer", 20f, 2f, 2f, Enemy.EnemyType.Humanoid);
            Enemy drummer = go.GetComponent<Enemy>();
            drummer.IsOnlyRanged = true;
            drummer.Projectile = ArrowPrefab();
            go.AddComponent<BuffAlliesBehaviour>().buffAmount = 1;
            go.AddComponent<BuffAlliesOnDeath>();
            return go;
        }

        /// <summary>
        /// The demon wall: it walks a slot a turn, eats the fodder it reaches, and swallows the
        /// player whole when it gets to them. Tagged as the brick boss.
        /// </summary>
        private static GameObject DemonWall()
        {
            GameObject go = CatalogEnemy<DemonWallBossWalkEnemy>("DemonWall", 180f, 0f, 0f, Enemy.EnemyType.Material | Enemy.EnemyType.Boss, false);
            go.tag = "BrickBoss";
            DemonWallBossWalkEnemy wall = go.GetComponent<DemonWallBossWalkEnemy>();
            wall.Set("_enemyEatDistance", 2.5f);
            wall.screenShakeIntensityReference = 1000f;
            RuntimeAnimatorController clips = go.GetComponent<Animator>().runtimeAnimatorController;
            clips.AddState("open_mouth", new AnimationClip { length = 0.5f }, "idle");
            clips.AddState("close_mouth", new AnimationClip { length = 0.4f }, "idle");
            Parameters(go, ("open_mouth", AnimatorControllerParameterType.Trigger), ("close_mouth", AnimatorControllerParameterType.Trigger),
                ("moving", AnimatorControllerParameterType.Bool));
            GameObject mouth = go.CreateChild("Mouth");
            mouth.transform.localPosition = new Vector3(-0.3f, 0f, 0f);
            mouth.AddComponent<SpriteMask>();
            go.AddComponent<SpawnAchievementUnlockerForBattleEnd>().AchievementToUnlock = AchievementData.AchievementId.DEFEAT_WALL_BOSS;
            return go;
        }

        /// <summary>
        /// A weak walker cowering where it stands, in the demon wall's way; the wall eats it when it
        /// gets close, and it cries out.
        /// </summary>
        private static GameObject Fodder()
        {
            GameObject go = CatalogEnemy<FodderEnemy>("Fodder", 10f, 3f, 0f, Enemy.EnemyType.Minion);
            go.GetComponent<Enemy>().defaultMovement = 0;
            Emoter(go);
            Walker(go);
            return go;
        }

        /// <summary>
        /// A warden who shields pegs of the board and gains ballwark for each shielded peg; with
        /// enough it breaks them all and hurls the ballwark at the player. It heals hurt allies.
        /// </summary>
        private static GameObject Warden()
        {
            GameObject go = CatalogEnemy<Enemy>("Warden", 26f, 2f, 3f, Enemy.EnemyType.Humanoid);
            Enemy warden = go.GetComponent<Enemy>();
            warden.IsOnlyRanged = true;
            warden.Projectile = ArrowPrefab();
            go.AddComponent<CreateOrClaimPegboardShieldPegs>().numShieldPegs = 3;
            go.AddComponent<GainBallwarkBasedOnShieldPegs>().pegToBallwarkMod = 5;
            ConvertBallwarkToProjectile convert = go.AddComponent<ConvertBallwarkToProjectile>();
            convert.ballwarkConversionThreshold = 30;
            convert.damageModifier = 0.5f;
            convert.ballwarkProjectile = ArrowPrefab().GetComponent<Projectile>();
            RuntimeAnimatorController clips = go.GetComponent<Animator>().runtimeAnimatorController;
            clips.AddState("attack_alt", new AnimationClip { length = 0.4f }, "idle");
            Parameters(go, ("attack_alt", AnimatorControllerParameterType.Trigger));
            go.AddComponent<HealAlliesBehaviour>().healAmount = 8f;
            return go;
        }

        #endregion

        #region Parts

        /// <summary>
        /// An enemy of that kind on the battle's enemy prefab, with its heal effect: shown when it is
        /// healed, it hides itself when its clip ends.
        /// </summary>
        private static GameObject CatalogEnemy<T>(string name, float health, float melee, float ranged, Enemy.EnemyType types,
            bool ownHealthBar = true) where T : Enemy
        {
            GameObject go = EnemyPrefab<T>(name, health, melee, ranged, ownHealthBar);
            go.GetComponent<Enemy>().enemyTypes = types;
            GameObject heal = go.CreateChild("HealAnim");
            heal.SetActive(false);
            heal.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            RuntimeAnimatorController clips = new RuntimeAnimatorController();
            clips.AddState("heal", new AnimationClip { length = 0.5f }, "SetInvis");
            clips.AddState("SetInvis", new AnimationClip { length = 0.1f });
            heal.AddComponent<Animator>().runtimeAnimatorController = clips;
            heal.AddComponent<HideAfterAnim>();
            heal.AddComponent<HealAnimLocator>();
            return go;
        }

        /// <summary>A walker's vines, played when it is thorned and cannot walk.</summary>
        private static void Walker(GameObject go)
        {
            GameObject vines = go.CreateChild("Vines");
            vines.SetActive(false);
            vines.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            vines.AddComponent<Animator>();
            OneShotAnimation clip = vines.AddComponent<OneShotAnimation>();
            clip.Clip = new AnimationClip { length = 0.6f };
            go.GetComponent<Enemy>().Set("_vineAnimation", clip);
            Parameters(go, ("moving", AnimatorControllerParameterType.Bool));
        }

        /// <summary>The "!" over a head (hidden until shown): the fodder's and the ballista crew's.</summary>
        private static Emoter Emoter(GameObject go)
        {
            Emoter emoter = go.AddComponent<Emoter>();
            GameObject text = go.CreateChild("Emote");
            text.transform.localPosition = new Vector3(0f, 1.2f, 0f);
            emoter._emoteText = text.AddComponent<TextMeshPro>();
            text.SetActive(false);
            return emoter;
        }

        private static void Parameters(GameObject go, params (string Name, AnimatorControllerParameterType Type)[] parameters)
        {
            RuntimeAnimatorController clips = go.GetComponent<Animator>().runtimeAnimatorController;
            foreach ((string name, AnimatorControllerParameterType type) in parameters) clips.AddParameter(name, type);
        }

        private static EnemyAttack Attack(string name, int range)
        {
            EnemyAttack attack = ScriptableObject.CreateInstance<EnemyAttack>();
            attack.name = name;
            attack.AttackRange = range;
            return attack;
        }

        private static StarterSpawn Flying(GameObject enemy, int slot)
        {
            return new StarterSpawn { enemyPrefab = enemy, slotIndex = slot, slotType = EnemyManager.SlotType.FLYING };
        }

        /// <summary>An enemy placed outside the rows, at that x on the ground.</summary>
        private static StarterSpawn Stationary(GameObject enemy, float x)
        {
            return new StarterSpawn { enemyPrefab = enemy, slotType = EnemyManager.SlotType.STATIONARY, position = new Vector3(x, BattleScene.LastSlotPosition.y, 0f) };
        }

        #endregion
    }
}
