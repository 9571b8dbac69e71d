// The battle's own assets: the status effect data, the orbs only the battle sampler deck holds
// (multiball, slime, self-buff), a persistent orb, three enemies (a melee slime, a ranged archer, a boss), the board
// (its pegs of each kind, the frame with walls and the drain, the peg layout), the bombs the player
// throws, the navigation ball and the battles a map node can hold (MapDataBattle).
using System.Collections.Generic;
using System.Reflection;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.Enemies.Behaviours;
using Battle.Pachinko.BallBehaviours;
using Battle.PegBehaviour;
using Battle.StatusEffects;
using Data;
using Data.Deck;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class GameAssets
    {
        // Physics layers of the board, as the project's layer settings name them.
        public const int PegLayer = 8;
        public const int BombLayer = 9;
        public const int PoppedPegLayer = 10;

        public static StatusEffectData StatusEffectData { get; private set; }
        /// <summary>The melee slime, the ranged archer and the boss (no own health bar: the boss bar shows it).</summary>
        public static GameObject SlimeEnemy { get; private set; }
        public static GameObject ArcherEnemy { get; private set; }
        public static GameObject BossEnemy { get; private set; }
        /// <summary>The board: the layout of pegs, the frame (walls, drain) and the background.</summary>
        public static PegLayout BattleBoard { get; private set; }
        public static GameObject BattleFrame { get; private set; }
        public static GameObject BattleBackground { get; private set; }
        /// <summary>The bombs the player lobs at the enemies at the end of a turn.</summary>
        public static GameObject TossableBomb { get; private set; }
        public static GameObject TossableRiggedBomb { get; private set; }
        /// <summary>The ball shot after a battle to choose the next node.</summary>
        public static GameObject BattleNavigationOrb { get; private set; }
        /// <summary>The battles a map node can hold: an easy one, a harder one, the boss.</summary>
        public static MapDataBattle EasyBattle { get; private set; }
        public static MapDataBattle HardBattle { get; private set; }
        public static MapDataBattle BossBattle { get; private set; }
        /// <summary>What a battle opened on its own starts with (the deck manager's debug deck).</summary>
        public static DeckData BattleSamplerDeck { get; private set; }

        static partial void CreateBattleAssets()
        {
            LayerMask.SetLayerName(PegLayer, "PegCollider");
            LayerMask.SetLayerName(BombLayer, "Bombs");
            LayerMask.SetLayerName(PoppedPegLayer, "PoppedPegs");
            // Popped pegs only answer balls that revive them; the plain ball passes through.
            Physics2D.IgnoreLayerCollision(0, PoppedPegLayer);

            StatusEffectData = CreateStatusEffectData();
            CreateBattleOrbs();
            CreateEnemies();
            CreateBoard();

            EasyBattle = Battle("EasyBattle", 0, Starter(SlimeEnemy, 2), Starter(ArcherEnemy, 4));
            HardBattle = Battle("HardBattle", 5, Starter(SlimeEnemy, 1), Starter(ArcherEnemy, 3), Starter(SlimeEnemy, 5));
            BossBattle = Battle("BossBattle", 10, Starter(BossEnemy, 3), Starter(SlimeEnemy, 1));
            BossBattle.grantedRelicRarity = global::Relics.RelicRarity.BOSS;
            // The map's battles (the run's assets name them): this board and these enemies.
            foreach (MapDataBattle battle in EasyBattles) Fill(battle, EasyBattle);
            foreach (MapDataBattle battle in RandomBattles) Fill(battle, HardBattle);
            foreach (MapDataBattle battle in EliteBattles) Fill(battle, HardBattle);
            foreach (MapDataBattle battle in BossBattles) Fill(battle, BossBattle);

            Term("Battle/crit", "CRIT!");
            Term("Menu/floor_label", "Floor");
            Term("Menu/play_cruciball", "Cruciball");
        }

        #region Status effects

        private static StatusEffectData CreateStatusEffectData()
        {
            StatusEffectData data = ScriptableObject.CreateInstance<StatusEffectData>();
            data.name = "StatusEffectData";
            foreach (FieldInfo field in typeof(StatusEffectData).GetFields())
            {
                if (field.IsStatic) continue;
                if (field.FieldType == typeof(Sprite)) field.SetValue(data, BlankSprite());
                else if (field.FieldType == typeof(string)) field.SetValue(data, "StatusEffects/" + field.Name);
            }
            Term("StatusEffects/PoisonLocDesc", "Poison: takes damage at the end of each turn, one less each turn.");
            Term("StatusEffects/BallwarkLocDesc", "Ballwark: blocks that much damage.");
            Term("StatusEffects/StrengthLocDesc", "Strength: each attack deals that much more.");
            Term("StatusEffects/BlindLocDesc", "Blind: may miss its attacks.");
            Term("StatusEffects/BalanceLocDesc", "Balance: each peg deals that much more.");
            return data;
        }

        #endregion

        #region Orbs

        /// <summary>
        /// Three orbs of other kinds beside the shared ones: one that splits on its first peg hit,
        /// one that slimes the pegs it hits and poisons its target, one that gives the player
        /// ballwark for its pegs.
        /// </summary>
        private static void CreateBattleOrbs()
        {
            GameObject multi = ProjectileOrb("Matryorb", "matryorb", "Matryorb", "Splits in two on its first peg hit.", 1, 2f, 4f,
                PachinkoBall.OrbRarity.UNCOMMON);
            multi.AddComponent<Multiball>().multiballLevel = 1;

            GameObject slime = BallOrb<PoisonAttack>("Sludgorb", "sludgorb", "Sludgorb", "Slimes the pegs it hits; poisons its target.", 1, 2f, 3f,
                PachinkoBall.OrbRarity.UNCOMMON);
            slime.GetComponent<PoisonAttack>().PoisonIntensity = 2;
            slime.GetComponent<PoisonAttack>().Set("_shotPrefab", ShotPrefab("SludgorbShot"));
            slime.GetComponent<PoisonAttack>().Set("_criticalShotPrefab", ShotPrefab("SludgorbCritShot"));
            slime.AddComponent<PachinkoPegSlimer>().slimeType = Peg.SlimeType.Slow;

            GameObject shield = BallOrb<ApplyStatusEffectPerPegOnSelf>("Bulwarb", "bulwarb", "Bulwarb", "Gives a ballwark for every 4 pegs hit.", 1, 1f, 2f,
                PachinkoBall.OrbRarity.UNCOMMON);
            ApplyStatusEffectPerPegOnSelf selfBuff = shield.GetComponent<ApplyStatusEffectPerPegOnSelf>();
            selfBuff.effectToApply = StatusEffectType.Ballwark;
            selfBuff.pegCountPerStack = 4f;
            selfBuff.Set("_shotPrefab", ShotPrefab("BulwarbShot"));
            selfBuff.Set("_criticalShotPrefab", ShotPrefab("BulwarbCritShot"));

            // An orb that comes back: at persistence level 1 (its default) it is drawn twice before
            // it leaves the deck. No deck holds it; a test or a run adds it.
            ProjectileOrb("Boomerorb", "boomerorb", "Boomerorb", "Comes back once after it is fired.", 1, 2f, 3f,
                PachinkoBall.OrbRarity.UNCOMMON).AddComponent<PersistentOrb>();

            BattleSamplerDeck = ScriptableObject.CreateInstance<DeckData>();
            BattleSamplerDeck.name = "BattleSamplerDeck";
            BattleSamplerDeck.Balls = new List<GameObject>
            {
                Orb("Stone"), Orb("Dagger"), Orb("Bramball"), Orb("Mender"), multi, slime, shield,
            };
            // A battle opened on its own (no run) plays this deck.
            DeckManager.Set("_debugDeck", BattleSamplerDeck);

            BattleNavigationOrb = BallOrb<EmptyAction>("BattleNavigationOrb", "navigation", "Navigation Orb", "Choose where to go next.", 1, 0f, 0f,
                PachinkoBall.OrbRarity.NOT_PRESENT);
        }

        #endregion

        #region Enemies

        private static void CreateEnemies()
        {
            SlimeEnemy = EnemyPrefab("Slime", 30f, 8f, 2f, true);
            Enemy slime = SlimeEnemy.GetComponent<Enemy>();
            slime.enemyTypes = Enemy.EnemyType.Slime;
            slime.targetByDefault = true;

            ArcherEnemy = EnemyPrefab("Archer", 20f, 3f, 3f, true);
            Enemy archer = ArcherEnemy.GetComponent<Enemy>();
            archer.enemyTypes = Enemy.EnemyType.Humanoid;
            archer.IsOnlyRanged = true;
            archer.Projectile = ArrowPrefab();

            BossEnemy = EnemyPrefab("SlimeKing", 150f, 12f, 4f, false);
            Enemy boss = BossEnemy.GetComponent<Enemy>();
            boss.enemyTypes = Enemy.EnemyType.Slime | Enemy.EnemyType.Boss;
            boss.defaultMovement = 0;
            boss.Projectile = ArrowPrefab();
            HealAlliesBehaviour heal = BossEnemy.AddComponent<HealAlliesBehaviour>();
            heal.healAmount = 5f;
        }

        /// <summary>
        /// An enemy prefab: its body (sprite, collider for clicks and shots, animator, sounds), the
        /// targeting marker over it, its status effect icons and floating damage text and, unless
        /// it is a boss (who takes the boss health bar), its own health bar and text. The animator
        /// has an idle loop and the clips its attacks and hits play: the melee clip makes contact
        /// half-way.
        /// </summary>
        public static GameObject EnemyPrefab(string name, float health, float meleeDamage, float rangedDamage, bool ownHealthBar)
            => EnemyPrefab<Enemy>(name, health, meleeDamage, rangedDamage, ownHealthBar);

        /// <summary>The same, with an enemy of that kind.</summary>
        public static GameObject EnemyPrefab<T>(string name, float health, float meleeDamage, float rangedDamage, bool ownHealthBar) where T : Enemy
        {
            EnemyAttack attack = ScriptableObject.CreateInstance<EnemyAttack>();
            attack.name = name + "Attack";
            GameObject go = GameObject.CreateAsset(name);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(1f, 1f);
            go.AddComponent<AudioSource>();
            go.AddComponent<Animator>().runtimeAnimatorController = EnemyAnimations(attack);
            Enemy enemy = go.AddComponent<T>();
            enemy.StartingHealth = health;
            // At the levels that toughen enemies, a fifth more.
            enemy.StartingHealthFirstCruciball = Mathf.Round(health * 1.2f);
            enemy.DamagePerMeleeAttack = meleeDamage;
            enemy.DamagePerRangedAttack = rangedDamage;
            enemy.Set("_cruciballManager", CruciballManager);
            enemy.Set("_enemyAttack", attack);
            enemy.Set("_enemySfx", ScriptableObject.CreateInstance<EnemySfx>());
            enemy.Set("_meleeAppliedStatusEffects", new StatusEffect[0]);

            GameObject marker = go.CreateChild("TargetingUI");
            marker.transform.localPosition = new Vector3(0f, 0.8f, 0f);
            marker.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            TargetingUI targeting = marker.AddComponent<TargetingUI>();
            GameObject indicator = marker.CreateChild("Indicator");
            indicator.SetActive(false);
            targeting.Set("_indicator", indicator);

            GameObject canvas = go.CreateChild("EnemyCanvas");
            canvas.AddComponent<Canvas>();
            if (ownHealthBar)
            {
                GameObject healthBar = canvas.CreateChild("HealthBar");
                HealthBar(healthBar);
                enemy.HealthBarObj = healthBar;
                enemy.Set("_healthText", healthBar.CreateChild("HealthText").AddComponent<TextMeshProUGUI>());
            }
            GameObject status = canvas.CreateChild("StatusEffects");
            status.transform.localPosition = new Vector3(0f, -0.9f, 0f);
            StatusIcons(status);
            GameObject floatingText = canvas.CreateChild("FloatingText");
            floatingText.AddComponent<TextMeshPro>();
            floatingText.AddComponent<FloatingText>();
            floatingText.SetActive(false);
            return go;
        }

        private static RuntimeAnimatorController EnemyAnimations(EnemyAttack attack)
        {
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddState("idle", new AnimationClip { length = 1f, isLooping = true });
            controller.AddState(attack.MeleeAttackTrigger, new AnimationClip
            {
                length = 0.4f,
                events = new[] { new AnimationEvent { time = 0.2f, functionName = "MeleeAttackMadeContact" } },
            }, "idle");
            controller.AddState(attack.RangedAttackAnimation, new AnimationClip { length = 0.4f }, "idle");
            controller.AddState("heal", new AnimationClip { length = 0.4f }, "idle");
            controller.AddState("damaged", new AnimationClip { length = 0.3f }, "idle");
            controller.AddState("death", new AnimationClip { length = 0.5f });
            foreach (string trigger in new[] { attack.MeleeAttackTrigger, attack.RangedAttackAnimation, "heal", "damaged", "death" })
            {
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            }
            controller.AddParameter("health_percent", AnimatorControllerParameterType.Float);
            return controller;
        }

        /// <summary>An arrow that flies straight at the player.</summary>
        private static GameObject ArrowPrefab()
        {
            GameObject arrow = GameObject.CreateAsset("Arrow");
            arrow.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            StraightProjectile projectile = arrow.AddComponent<StraightProjectile>();
            projectile.Speed = 12f;
            projectile.FiringOffset = Vector3.zero;
            projectile.appliedStatusEffects = new StatusEffect[0];
            return arrow;
        }

        /// <summary>A health bar: its fill and the self-damage preview over it.</summary>
        public static UpdateSlider HealthBar(GameObject bar)
        {
            UpdateSlider slider = bar.AddComponent<UpdateSlider>();
            slider.Set("_fill", bar.CreateChild("Fill").transform);
            GameObject preview = bar.CreateChild("SelfDamagePreview");
            preview.SetActive(false);
            slider.Set("_selfDamagePreview", preview.transform);
            slider.Set("_selfDamagePreviewRenderer", preview.AddComponent<SpriteRenderer>());
            return slider;
        }

        /// <summary>The row of status effect icons: each icon its sprite and number, hovered for its tooltip.</summary>
        public static StatusEffectIconManager StatusIcons(GameObject holder)
        {
            StatusEffectIconManager icons = holder.AddComponent<StatusEffectIconManager>();
            GameObject icon = GameObject.CreateAsset("StatusEffectIcon");
            icon.AddComponent<RectTransform>();
            StatusEffectIcon iconScript = icon.AddComponent<StatusEffectIcon>();
            iconScript.Set("_image", icon.AddComponent<Image>());
            iconScript.Set("_intensityText", icon.CreateChild("Intensity").AddComponent<TextMeshProUGUI>());
            icon.AddComponent<BoxCollider2D>().isTrigger = true;
            icons.Set("_statusEffectIconPrefab", icon);
            return icons;
        }

        #endregion

        #region Board

        /// <summary>
        /// The board: five staggered rows of round pegs between y 2.5 and -3.5 (two of them slimy
        /// and one shielded), a bomb right under the ball's start, a long peg and a bouncer in the
        /// bottom row; walls at x ±8.5 and a drain under the board. The ball starts at (0, 4).
        /// </summary>
        private static void CreateBoard()
        {
            GameObject pegText = GameObject.CreateAsset("PegText");
            pegText.AddComponent<TextMeshPro>();

            GameObject coin = GameObject.CreateAsset("PegCoin");
            coin.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            coin.AddComponent<Animator>();
            coin.CreateChild("CoinCount").AddComponent<TextMeshPro>();
            PegCoinOverlay coinOverlay = coin.AddComponent<PegCoinOverlay>();

            PegShieldOverlay shield = ShieldOverlay(GameObject.CreateAsset("PegShield"));
            GameObject bomb = GameObject.CreateAsset("Bomb");
            WireBomb(bomb);

            GameObject layout = GameObject.CreateAsset("ForestPegLayout");
            float[] rows = { 2.5f, 1f, -0.5f, -2f, -3.5f };
            int index = 0;
            for (int r = 0; r < rows.Length; r++)
            {
                float offset = r % 2 == 0 ? 0f : 0.75f;
                for (float x = -6f + offset; x <= 6f; x += 1.5f)
                {
                    Vector3 position = new Vector3(x, rows[r], 0f);
                    index++;
                    if (r == 0 && Mathf.Approximately(x, 0f))
                    {
                        GameObject placed = layout.CreateChild("Bomb");
                        placed.transform.localPosition = position;
                        WireBomb(placed);
                        continue;
                    }
                    if (r == 4 && Mathf.Approximately(x, -6f))
                    {
                        BouncerPeg(layout, "Bouncer", position, pegText);
                        continue;
                    }
                    if (r == 4 && Mathf.Approximately(x, 4.5f))
                    {
                        LongPeg(layout, "LongPeg", position, pegText, coinOverlay, shield, bomb);
                        continue;
                    }
                    bool slimy = r == 3 && (Mathf.Approximately(x, -3.75f) || Mathf.Approximately(x, 3.75f));
                    GameObject peg = slimy
                        ? SlimePeg(layout, "SlimePeg" + index, position, pegText, coinOverlay, shield, bomb)
                        : RoundPeg(layout, "Peg" + index, position, pegText, coinOverlay, shield, bomb);
                    if (r == 2 && Mathf.Approximately(x, 1.5f))
                    {
                        // A shield over the peg in the prefab: the peg starts shielded.
                        ShieldOverlay(peg.CreateChild("Shield"));
                        peg.name = "ShieldPeg";
                    }
                }
            }

            BattleBoard = ScriptableObject.CreateInstance<PegLayout>();
            BattleBoard.name = "ForestBoard";
            BattleBoard.PegLayoutPrefab = layout;
            BattleBoard.BallStartingPosition = new Vector2(0f, 4f);

            BattleFrame = GameObject.CreateAsset("BattleFrame");
            PhysicsMaterial2D wallMaterial = new PhysicsMaterial2D { name = "Wall", bounciness = 0.6f };
            foreach (float x in new[] { -8.5f, 8.5f })
            {
                GameObject wall = BattleFrame.CreateChild(x < 0 ? "LeftWall" : "RightWall");
                wall.tag = "Wall";
                wall.transform.localPosition = new Vector3(x, -3f, 0f);
                BoxCollider2D box = wall.AddComponent<BoxCollider2D>();
                box.size = new Vector2(1f, 16f);
                box.sharedMaterial = wallMaterial;
            }
            GameObject drain = BattleFrame.CreateChild("Drain");
            drain.transform.localPosition = new Vector3(0f, -8f, 0f);
            BoxCollider2D drainBox = drain.AddComponent<BoxCollider2D>();
            drainBox.size = new Vector2(18f, 1f);
            drainBox.isTrigger = true;
            drain.AddComponent<Destroyer>();

            BattleBackground = GameObject.CreateAsset("ForestBackground");
            BattleBackground.AddComponent<SpriteRenderer>().sprite = BlankSprite();

            TossableBomb = TossBomb("TossableBomb", false);
            TossableRiggedBomb = TossBomb("TossableRiggedBomb", true);
        }

        private static PhysicsMaterial2D _pegMaterial;

        private static PhysicsMaterial2D PegMaterial()
        {
            return _pegMaterial ?? (_pegMaterial = new PhysicsMaterial2D { name = "Peg", bounciness = 0.55f });
        }

        /// <summary>
        /// A round peg: the solid collider and its trigger on the peg, the popped ones (off) and the
        /// special-peg trigger (off) on children of the popped layer, its slime overlay (off), and
        /// its sprites for each state.
        /// </summary>
        private static GameObject RoundPeg(GameObject layout, string name, Vector3 position, GameObject pegText,
            PegCoinOverlay coin, PegShieldOverlay shield, GameObject bomb)
        {
            GameObject go = layout.CreateChild(name);
            go.transform.localPosition = position;
            RegularPeg peg = go.AddComponent<RegularPeg>();
            WirePeg(go, peg, pegText, coin, shield);
            peg.Set("_bombPrefab", bomb);
            return go;
        }

        /// <summary>A peg covered in slime: the ball slows through it, it can turn into a bomb, never a crit or refresh peg.</summary>
        private static GameObject SlimePeg(GameObject layout, string name, Vector3 position, GameObject pegText,
            PegCoinOverlay coin, PegShieldOverlay shield, GameObject bomb)
        {
            GameObject go = layout.CreateChild(name);
            go.transform.localPosition = position;
            SlimeOnlyPeg peg = go.AddComponent<SlimeOnlyPeg>();
            WirePeg(go, peg, pegText, coin, shield, true);
            peg.Set("_bombPrefab", bomb);
            GameObject slime = go.CreateChild("Slime");
            SpriteRenderer slimeRenderer = slime.AddComponent<SpriteRenderer>();
            slimeRenderer.sprite = BlankSprite();
            peg.Set("_slimeRenderer", slimeRenderer);
            peg.Set("_slimeAnimator", slime.AddComponent<Animator>());
            GameObject shine = go.CreateChild("SlimeShine");
            peg.Set("_slimeShineRenderer", shine.AddComponent<SpriteRenderer>());
            peg.Set("_slimeShineAnimator", shine.AddComponent<Animator>());
            return go;
        }

        /// <summary>The ball passes through a slimy peg: its one collider is a trigger.</summary>
        private static void WirePeg(GameObject go, RegularPeg peg, GameObject pegText, PegCoinOverlay coin, PegShieldOverlay shield, bool slimy = false)
        {
            go.tag = "Peg";
            go.layer = PegLayer;
            SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = BlankSprite();
            go.AddComponent<Animator>();
            go.AddComponent<MMFeedbacks>();
            CircleCollider2D solid = go.AddComponent<CircleCollider2D>();
            solid.radius = 0.3f;
            solid.sharedMaterial = PegMaterial();
            solid.isTrigger = slimy;
            CircleCollider2D trigger = solid;
            if (!slimy)
            {
                trigger = go.AddComponent<CircleCollider2D>();
                trigger.radius = 0.35f;
                trigger.isTrigger = true;
            }

            GameObject popped = go.CreateChild("Popped");
            popped.layer = PoppedPegLayer;
            CircleCollider2D poppedCollider = popped.AddComponent<CircleCollider2D>();
            poppedCollider.radius = 0.3f;
            poppedCollider.enabled = false;
            CircleCollider2D poppedTrigger = popped.AddComponent<CircleCollider2D>();
            poppedTrigger.radius = 0.35f;
            poppedTrigger.isTrigger = true;
            poppedTrigger.enabled = false;
            GameObject special = go.CreateChild("Special");
            special.layer = PoppedPegLayer;
            CircleCollider2D specialTrigger = special.AddComponent<CircleCollider2D>();
            specialTrigger.radius = 0.4f;
            specialTrigger.isTrigger = true;
            specialTrigger.enabled = false;

            GameObject slime = go.CreateChild("PegSlime");
            slime.SetActive(false);
            slime.AddComponent<SpriteRenderer>();
            RegularPegSlimeBehaviour slimeBehaviour = slime.AddComponent<RegularPegSlimeBehaviour>();
            slimeBehaviour.slowSprite = BlankSprite();
            slimeBehaviour.slowMaterial = new PhysicsMaterial2D { name = "Slow", bounciness = 0.2f };

            peg.Set("_collider", solid);
            peg.Set("_trigger", trigger);
            peg.Set("_poppedPegCollider", poppedCollider);
            peg.Set("_poppedPegTrigger", poppedTrigger);
            peg.Set("_specialPegCollider", specialTrigger);
            foreach (string sprite in new[] { "_regularSprite", "_previouslyClearedSprite", "_bonusSprite", "_resetSprite", "_critSprite", "_destroyedSprite" })
            {
                peg.Set(sprite, BlankSprite());
            }
            peg.pegTextPrefab = pegText;
            peg.relicManager = RelicManager;
            peg.Set("pegCoinOverlayPrefab", coin);
            peg.Set("pegShieldOverlayPrefab", shield);
        }

        private static PegShieldOverlay ShieldOverlay(GameObject go)
        {
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            go.AddComponent<Animator>();
            return go.AddComponent<PegShieldOverlay>();
        }

        /// <summary>A bomb on the board: lit by the first hit, it goes off on the second and is thrown at the end of the turn.</summary>
        private static void WireBomb(GameObject go)
        {
            go.tag = "Bomb";
            go.layer = BombLayer;
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            go.AddComponent<Animator>();
            CircleCollider2D solid = go.AddComponent<CircleCollider2D>();
            solid.radius = 0.35f;
            solid.sharedMaterial = PegMaterial();
            Bomb bomb = go.AddComponent<Bomb>();
            bomb.pegType = Peg.PegType.BOMB;
            bomb.relicManager = RelicManager;
            bomb.Set("_collider", solid);
            bomb.Set("_bombSprite", BlankSprite());
            bomb.Set("_riggedBombSprite", BlankSprite());
        }

        /// <summary>A bouncer: never cleared, it pushes the ball away.</summary>
        private static void BouncerPeg(GameObject layout, string name, Vector3 position, GameObject pegText)
        {
            GameObject go = layout.CreateChild(name);
            go.transform.localPosition = position;
            go.tag = "Bouncer";
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            CircleCollider2D solid = go.AddComponent<CircleCollider2D>();
            solid.radius = 0.35f;
            solid.sharedMaterial = new PhysicsMaterial2D { name = "Bouncer", bounciness = 0.9f };
            BouncerPeg peg = go.AddComponent<BouncerPeg>();
            peg.pegType = Peg.PegType.BOUNCER;
            peg.relicManager = RelicManager;
            peg.pegTextPrefab = pegText;
            peg.Set("_collider", solid);
        }

        /// <summary>
        /// A long peg: a box the ball rolls along (a mesh of four corners), its popped colliders
        /// (off) on the popped layer, and its materials, set up as the board tool does.
        /// </summary>
        private static void LongPeg(GameObject layout, string name, Vector3 position, GameObject pegText,
            PegCoinOverlay coin, PegShieldOverlay shield, GameObject bomb)
        {
            GameObject go = layout.CreateChild(name);
            go.transform.localPosition = position;
            go.tag = "Peg";
            go.layer = PegLayer;
            BoxCollider2D solid = go.AddComponent<BoxCollider2D>();
            solid.size = new Vector2(1.6f, 0.3f);
            solid.sharedMaterial = PegMaterial();
            go.AddComponent<MeshRenderer>();
            Mesh mesh = new Mesh
            {
                vertices = new[] { new Vector3(-0.8f, -0.15f), new Vector3(-0.8f, 0.15f), new Vector3(0.8f, -0.15f), new Vector3(0.8f, 0.15f) },
            };
            go.AddComponent<MeshFilter>().mesh = mesh;
            GameObject popped = go.CreateChild("Popped");
            popped.layer = PoppedPegLayer;
            BoxCollider2D poppedCollider = popped.AddComponent<BoxCollider2D>();
            poppedCollider.size = solid.size;
            poppedCollider.enabled = false;
            BoxCollider2D poppedTrigger = popped.AddComponent<BoxCollider2D>();
            poppedTrigger.size = solid.size;
            poppedTrigger.isTrigger = true;
            poppedTrigger.enabled = false;
            GameObject special = go.CreateChild("Special");
            special.layer = PoppedPegLayer;
            BoxCollider2D specialTrigger = special.AddComponent<BoxCollider2D>();
            specialTrigger.size = solid.size * 1.2f;
            specialTrigger.isTrigger = true;
            specialTrigger.enabled = false;
            GameObject slime = go.CreateChild("LongPegSlime");
            slime.SetActive(false);
            slime.AddComponent<MeshRenderer>().material = new Material(Shader.Find("LongPegSlime"));
            slime.AddComponent<LongPegSlimeBehaviour>().slowMaterial = new PhysicsMaterial2D { name = "Slow", bounciness = 0.2f };

            LongPeg peg = go.AddComponent<LongPeg>();
            peg.relicManager = RelicManager;
            peg.pegTextPrefab = pegText;
            peg.Set("_collider", solid);
            peg.Set("_poppedPegCollider", poppedCollider);
            peg.Set("_poppedPegTrigger", poppedTrigger);
            peg.Set("_specialPegCollider", specialTrigger);
            peg.Set("_bombPrefab", bomb);
            peg.Set("pegCoinOverlayPrefab", coin);
            peg.Set("pegShieldOverlayPrefab", shield);
            go.AddComponent<LongPegSetup>();
        }

        /// <summary>A bomb the player lobs: it flies in an arc, lands, explodes (its clip) and is gone.</summary>
        private static GameObject TossBomb(string name, bool rigged)
        {
            GameObject go = GameObject.CreateAsset(name);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            go.AddComponent<AudioSource>();
            Animator animator = go.AddComponent<Animator>();
            RuntimeAnimatorController controller = new RuntimeAnimatorController();
            controller.AddState("fly", new AnimationClip { length = 1f, isLooping = true });
            controller.AddState("explode", new AnimationClip { length = 0.3f });
            controller.AddParameter("explode", AnimatorControllerParameterType.Trigger);
            animator.runtimeAnimatorController = controller;
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>().radius = 0.2f;
            go.AddComponent<BombLob>().isRigged = rigged;
            return go;
        }

        #endregion

        #region Battles

        private static StarterSpawn Starter(GameObject enemy, int slot)
        {
            return new StarterSpawn { enemyPrefab = enemy, slotIndex = slot };
        }

        private static MapDataBattle Battle(string name, int goldModifier, params StarterSpawn[] starters)
        {
            MapDataBattle battle = ScriptableObject.CreateInstance<MapDataBattle>();
            battle.name = name;
            battle.pegLayout = BattleBoard;
            battle.pegboardFrame = BattleFrame;
            battle.background = BattleBackground;
            battle.waveGroups = new WaveGroup[0];
            battle.starterSpawns = new List<StarterSpawn>(starters);
            battle.availableGoldModifier = goldModifier;
            return battle;
        }

        /// <summary>Gives a battle of the map the board, frame, background and enemies of one of these.</summary>
        private static void Fill(MapDataBattle battle, MapDataBattle like)
        {
            battle.pegLayout = like.pegLayout;
            battle.pegboardFrame = like.pegboardFrame;
            battle.background = like.background;
            battle.starterSpawns = new List<StarterSpawn>(like.starterSpawns);
            battle.availableGoldModifier = like.availableGoldModifier;
        }

        #endregion
    }

    /// <summary>
    /// What the board tool leaves on a long peg: its timing, colours and state sprites
    /// (LongPeg.Initialize) and its materials (LongPeg.SetMaterials), given when the peg wakes.
    /// </summary>
    public class LongPegSetup : MonoBehaviour
    {
        private void Awake()
        {
            LongPeg peg = GetComponent<LongPeg>();
            LongPeg.LongPegColors colors = new LongPeg.LongPegColors
            {
                Regular = Color.white, Bonus = Color.yellow, Hit = Color.grey, Cleared = Color.clear,
            };
            peg.Initialize(0.5f, colors, GameAssets.BlankSprite(), GameAssets.BlankSprite());
            peg.SetMaterials(new Material(Shader.Find("LongPegActive")), new Material(Shader.Find("LongPegRefresh")),
                new Material(Shader.Find("LongPegCrit")), new Material(Shader.Find("LongPegDestroyed")));
        }
    }
}
