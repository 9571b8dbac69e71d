// The battle scene's fighting side, built as its scene file and prefabs hold it (blank art): the
// main camera, the player (health, status effects, animations), the battle object's managers, and
// the prefabs of enemies and projectile orbs with their placeholder animations.
using System.Reflection;
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.Enemies.Attacks;
using Battle.StatusEffects;
using Cruciball;
using Relics;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Host
{
    public static class BattleFieldBuilder
    {
        /// <summary>The main camera with its shaker, its way back after a shake and the damage vignette.</summary>
        public static Camera MainCamera()
        {
            GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
            Camera camera = go.AddComponent<Camera>();
            PostProcessVolume volume = go.AddComponent<PostProcessVolume>();
            volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            volume.profile.AddSettings<Vignette>();
            go.AddComponent<ScreenShaker>();
            go.AddComponent<ReturnCameraToDefaultPos>();
            return camera;
        }

        /// <summary>The icons of status effects: one sprite each, named after its type.</summary>
        public static StatusEffectData StatusEffectData()
        {
            StatusEffectData data = ScriptableObject.CreateInstance<StatusEffectData>();
            foreach (FieldInfo field in typeof(StatusEffectData).GetFields())
            {
                if (field.FieldType == typeof(Sprite)) field.SetValue(data, BlankSprite());
                else if (field.FieldType == typeof(string) && !field.IsStatic) field.SetValue(data, "StatusEffects/" + field.Name);
            }
            return data;
        }

        /// <summary>The battle object: the attack manager (with its sound source) and the enemy manager.</summary>
        public static GameObject BattleObject()
        {
            GameObject go = new GameObject("BattleController");
            go.AddComponent<AudioSource>();
            AttackManager attackManager = go.AddComponent<AttackManager>();
            Set(attackManager, "_sfxAudioSource", go.GetComponent<AudioSource>());
            go.AddComponent<EnemyManager>();
            return go;
        }

        /// <summary>
        /// The player at the given health: its health bar and texts, its status effect icons, its
        /// battle animations (no attack clips, so an attack leaves at once) and sounds.
        /// </summary>
        public static PlayerHealthController Player(Vector3 position, FloatVariable health, FloatVariable maxHealth,
            RelicManager relicManager, CruciballManager cruciballManager)
        {
            GameObject go = new GameObject("Player") { tag = "Player" };
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<Animator>();
            go.AddComponent<AudioSource>();
            PlayerHealthController player = go.AddComponent<PlayerHealthController>();
            go.AddComponent<PeglinBattleAnimationController>();
            GameObject canvas = go.CreateChild("PlayerCanvas");
            canvas.AddComponent<Canvas>();
            GameObject healthBar = canvas.CreateChild("PlayerHealthBar");

            Set(player, "_playerHealth", health);
            Set(player, "_maxPlayerHealth", maxHealth);
            Set(player, "_relicManager", relicManager);
            Set(player, "_cruciballManager", cruciballManager);
            Set(player, "_damageFloatingTextPrefab", FloatingTextPrefab());
            Set(player, "_damageFloatingTextStartPos", canvas.CreateChild("TextStart").AddComponent<RectTransform>());
            Set(player, "_healthText", canvas.CreateChild("PlayerHealthText").AddComponent<TextMeshProUGUI>());
            Set(player, "_barScript", HealthBar(healthBar));
            Set(player, "_sfxSource", go.GetComponent<AudioSource>());
            Set(player, "_playerSfx", ScriptableObject.CreateInstance<PlayerSfx>());
            Set(player, "HealParticleAnim", go.CreateChild("HealAnim"));
            Set(player, "GameOverObj", new GameObject("GameOver"));
            player.GameOverObj.SetActive(false);
            StatusIcons(canvas.CreateChild("PlayerStatusEffects"));
            go.SetActive(true);
            return player;
        }

        /// <summary>
        /// An enemy prefab: its body (sprite, collider for clicks and shots, animator, sounds), the
        /// targeting marker over it, its health bar and text, its status effect icons and its
        /// floating damage text. The animator has an idle loop and the clips its attacks and hits
        /// play: the melee clip makes contact half-way.
        /// </summary>
        public static GameObject EnemyPrefab(string name, float health, float meleeDamage, float rangedDamage,
            EnemyAttack attack, CruciballManager cruciballManager)
        {
            GameObject go = GameObject.CreateAsset(name);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            Animator animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = EnemyAnimations(attack);
            Enemy enemy = go.AddComponent<Enemy>();
            enemy.StartingHealth = health;
            enemy.StartingHealthFirstCruciball = health;
            enemy.DamagePerMeleeAttack = meleeDamage;
            enemy.DamagePerRangedAttack = rangedDamage;
            Set(enemy, "_cruciballManager", cruciballManager);
            Set(enemy, "_enemyAttack", attack);
            Set(enemy, "_enemySfx", ScriptableObject.CreateInstance<EnemySfx>());
            Set(enemy, "_meleeAppliedStatusEffects", new StatusEffect[0]);

            GameObject marker = go.CreateChild("TargetingUI");
            marker.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            marker.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            marker.AddComponent<TargetingUI>();

            GameObject canvas = go.CreateChild("EnemyCanvas");
            canvas.AddComponent<Canvas>();
            GameObject healthBar = canvas.CreateChild("HealthBar");
            HealthBar(healthBar);
            enemy.HealthBarObj = healthBar;
            Set(enemy, "_healthText", healthBar.CreateChild("HealthText").AddComponent<TextMeshProUGUI>());
            StatusIcons(canvas.CreateChild("StatusEffects"));
            GameObject floatingText = canvas.CreateChild("FloatingText");
            floatingText.AddComponent<TextMeshPro>();
            floatingText.AddComponent<FloatingText>();
            floatingText.SetActive(false);
            return go;
        }

        /// <summary>
        /// A projectile orb prefab: damage per peg and per crit peg, its shot and critical shot (each
        /// flies to its target and hits it).
        /// </summary>
        public static GameObject ProjectileOrbPrefab(string name, float damagePerPeg, float critDamagePerPeg)
        {
            GameObject orb = GameObject.CreateAsset(name);
            ProjectileAttack attack = orb.AddComponent<ProjectileAttack>();
            attack.locNameString = name.ToLowerInvariant();
            attack.locDescStrings = new string[0];
            attack.DamagePerPeg = damagePerPeg;
            attack.CritDamagePerPeg = critDamagePerPeg;
            Set(attack, "_shotPrefab", ShotPrefab(name + "Shot"));
            Set(attack, "_criticalShotPrefab", ShotPrefab(name + "CritShot"));
            return orb;
        }

        private static GameObject ShotPrefab(string name)
        {
            GameObject shot = GameObject.CreateAsset(name);
            shot.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            shot.AddComponent<CircleCollider2D>().isTrigger = true;
            shot.AddComponent<Rigidbody2D>().isKinematic = true;
            shot.AddComponent<ShotBehavior>();
            return shot;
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
            controller.AddState("damaged", new AnimationClip { length = 0.3f }, "idle");
            controller.AddState("death", new AnimationClip { length = 0.5f });
            foreach (string trigger in new[] { attack.MeleeAttackTrigger, attack.RangedAttackAnimation, "damaged", "death" })
            {
                controller.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
            }
            controller.AddParameter("health_percent", AnimatorControllerParameterType.Float);
            return controller;
        }

        private static UpdateSlider HealthBar(GameObject bar)
        {
            UpdateSlider slider = bar.AddComponent<UpdateSlider>();
            Set(slider, "_fill", bar.CreateChild("Fill").transform);
            GameObject preview = bar.CreateChild("SelfDamagePreview");
            preview.SetActive(false);
            Set(slider, "_selfDamagePreview", preview.transform);
            Set(slider, "_selfDamagePreviewRenderer", preview.AddComponent<SpriteRenderer>());
            return slider;
        }

        private static void StatusIcons(GameObject holder)
        {
            StatusEffectIconManager icons = holder.AddComponent<StatusEffectIconManager>();
            GameObject icon = GameObject.CreateAsset("StatusEffectIcon");
            StatusEffectIcon iconScript = icon.AddComponent<StatusEffectIcon>();
            Set(iconScript, "_image", icon.AddComponent<Image>());
            Set(iconScript, "_intensityText", icon.CreateChild("Intensity").AddComponent<TextMeshProUGUI>());
            Set(icons, "_statusEffectIconPrefab", icon);
        }

        private static GameObject FloatingTextPrefab()
        {
            GameObject text = GameObject.CreateAsset("FloatingText");
            text.AddComponent<TextMeshProUGUI>();
            text.AddComponent<FloatingText>();
            return text;
        }

        private static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
        }

        /// <summary>Sets a serialized field as the inspector would.</summary>
        public static void Set(object target, string field, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }
}
