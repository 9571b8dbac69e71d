// The main menu's own assets: the class characters of the character select (one prefab a class,
// with its unlock, texts, animations and highlight), the icon and row prefabs of the loadout
// screens, the tooltip cards, and the menu's localisation terms.
using System;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using Peglin;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu;
using PeglinUI.StatusEffect;
using Relics;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class GameAssets
    {
        /// <summary>The difficulty levels' description terms (under "Cruciball/"), level 1 first.</summary>
        public static readonly string[] CruciballDescriptionKeys =
        {
            "additional_stones", "elites_in_scenario", "fewer_crit_pegs", "increased_misnavigation_damage",
            "fewer_refresh_pegs", "regular_enemies_increased_health", "reduced_post_battle_heal", "less_gold_available",
            "increased_rigged_damage", "bosses_increased_health", "discardable_dud_orb", "reduced_bomb_damage",
            "less_healing_from_bosses", "lower_max_health", "double_enemy_reload_turns",
        };

        private static readonly string[] CruciballDescriptions =
        {
            "An extra weak Stone in the starting deck.", "Unknown rooms may hold elite battles.", "Fewer crit pegs.",
            "Missing a navigation slot hurts more.", "Fewer refresh pegs.", "Regular enemies have more health.",
            "Less healing after a battle.", "Less gold from battles.", "Rigged bombs hurt more.",
            "Bosses have more health.", "A cursed orb in the starting deck.", "Bombs deal less damage.",
            "Less healing from bosses.", "Lower max health.", "Enemies take an extra turn on a reload.",
        };

        /// <summary>The first class is open from the start; each other one opens with an achievement.</summary>
        private static readonly AchievementData.AchievementId[] ClassUnlocks =
        {
            AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY, // unused: the first class starts unlocked
            AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE,
            AchievementData.AchievementId.POISON_AMOUNT_ON_ENEMY,
            AchievementData.AchievementId.MULTIPLE_SLIME_BOUNCES,
        };

        private static readonly string[] ClassDescriptions =
        {
            "A steady start: stones and a dagger.",
            "A knight of the board who steadies his balance as he reloads.",
            "A rogue whose attacks blind the enemy.",
            "A tinkerer whose wall bounces count as peg hits.",
        };

        /// <summary>The achievement that unlocks a class on the character select.</summary>
        public static AchievementData.AchievementId ClassUnlock(Class cl) => ClassUnlocks[(int)cl];

        /// <summary>
        /// A class's character: its body (sprite, animator, animation event relay), the highlight
        /// shown while it is chosen, and the terms of its name, description and starting relic.
        /// </summary>
        private static SelectableCharacter ClassCharacter(Class cl)
        {
            GameObject go = GameObject.CreateAsset(cl.ToString());
            GameObject body = go.CreateChild("Body");
            body.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            body.AddComponent<Animator>().runtimeAnimatorController = CharacterAnimations();
            body.AddComponent<AnimationEventBroadcaster>();
            GameObject highlight = go.CreateChild("Highlight");
            highlight.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            highlight.SetActive(false);

            SelectableCharacter character = go.AddComponent<SelectableCharacter>();
            character.characterClass = cl;
            character.startsUnlocked = cl == default(Class);
            character.unlockAchievementId = ClassUnlock(cl);
            character.highlight = highlight;
            string key = "Classes/" + cl.ToString().ToLowerInvariant();
            character.classNameLocKey = key + "_name";
            character.classDescriptionLocKey = key + "_desc";
            Relic relic = Loadout(cl).StartingRelics[0];
            character.classRelicNameLocKey = relic.nameKey;
            character.classRelicDescriptionLocKey = relic.descKey;
            character.classRelicIcon = relic.sprite;
            return character;
        }

        /// <summary>Idle and walking loops, and the orb drop: the orb leaves at its middle, then back to idle.</summary>
        private static RuntimeAnimatorController CharacterAnimations()
        {
            var controller = new RuntimeAnimatorController();
            controller.AddState("idle", new AnimationClip { name = "idle", length = 1f, isLooping = true });
            controller.AddState("moving", new AnimationClip { name = "moving", length = 0.5f, isLooping = true });
            controller.AddState("drop_orb", new AnimationClip
            {
                name = "drop_orb",
                length = 0.5f,
                events = new[]
                {
                    new AnimationEvent { time = 0.25f, functionName = "AnimationAction" },
                    new AnimationEvent { time = 0.48f, functionName = "AnimationFinished" },
                },
            }, "idle");
            return controller;
        }

        /// <summary>
        /// A regular peg of the menu's boards: its solid collider and trigger, the popped ones and
        /// the special-peg trigger (off) on children, its sprite for each state and its buff text.
        /// </summary>
        public static RegularPeg MenuPeg(GameObject parent, string name, Vector3 localPosition, GameObject pegText)
        {
            GameObject go = parent.CreateChild(name);
            go.transform.localPosition = localPosition;
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            go.AddComponent<Animator>();
            go.AddComponent<MMFeedbacks>();
            CircleCollider2D solid = go.AddComponent<CircleCollider2D>();
            solid.radius = 0.3f;
            solid.sharedMaterial = new PhysicsMaterial2D { name = "MenuPeg", bounciness = 0.55f };
            CircleCollider2D trigger = go.AddComponent<CircleCollider2D>();
            trigger.radius = 0.35f;
            trigger.isTrigger = true;
            GameObject popped = go.CreateChild("Popped");
            CircleCollider2D poppedCollider = popped.AddComponent<CircleCollider2D>();
            poppedCollider.radius = 0.3f;
            poppedCollider.enabled = false;
            CircleCollider2D poppedTrigger = popped.AddComponent<CircleCollider2D>();
            poppedTrigger.radius = 0.35f;
            poppedTrigger.isTrigger = true;
            poppedTrigger.enabled = false;
            CircleCollider2D special = go.CreateChild("Special").AddComponent<CircleCollider2D>();
            special.isTrigger = true;
            special.enabled = false;

            RegularPeg peg = go.AddComponent<RegularPeg>();
            peg.Set("_collider", solid).Set("_trigger", trigger).Set("_poppedPegCollider", poppedCollider)
                .Set("_poppedPegTrigger", poppedTrigger).Set("_specialPegCollider", special);
            foreach (string sprite in new[] { "_regularSprite", "_previouslyClearedSprite", "_bonusSprite", "_resetSprite", "_critSprite", "_destroyedSprite" })
                peg.Set(sprite, BlankSprite());
            peg.relicManager = RelicManager;
            peg.pegTextPrefab = pegText;
            return peg;
        }

        public static Image UiImage(GameObject parent, string name)
        {
            Image image = RoomParts.Node(parent, name).AddComponent<Image>();
            image.sprite = BlankSprite();
            return image;
        }

        /// <summary>
        /// An orb or relic icon of the loadout screens: the icon, its count and, when it can be
        /// chosen, a button with the arrow shown beside it while it is selected.
        /// </summary>
        public static GameObject LoadoutIconPrefab(string name, bool selectable)
        {
            GameObject go = GameObject.CreateAsset(name);
            go.AddComponent<RectTransform>();
            if (selectable) ArrowButton(go);
            LoadoutIcon icon = go.AddComponent<LoadoutIcon>();
            icon.Set("_iconImage", UiImage(go, "Icon"));
            icon.Set("_amountText", RoomParts.Text(go, "Amount"));
            return go;
        }

        /// <summary>A button with the arrow shown beside it while it is selected.</summary>
        private static void ArrowButton(GameObject go)
        {
            go.AddComponent<Button>();
            ArrowSelection arrow = go.AddComponent<ArrowSelection>();
            GameObject arrowImage = UiImage(go, "Arrow").gameObject;
            arrowImage.SetActive(false);
            arrow.Set("_arrow", arrowImage);
        }

        /// <summary>
        /// A row of the starting orb list in the orb editor: icon, name and count, the add, remove
        /// and delete buttons, and the controller prompts shown while it is selected.
        /// </summary>
        public static GameObject OrbRowPrefab()
        {
            GameObject go = GameObject.CreateAsset("OrbRow");
            go.AddComponent<RectTransform>();
            ArrowButton(go);
            LoadoutEditorOrbItem item = go.AddComponent<LoadoutEditorOrbItem>();
            item.iconImage = UiImage(go, "Icon");
            item.nameText = RoomParts.Text(go, "Name");
            item.amountText = RoomParts.Text(go, "Amount");
            var prompts = new List<GameObject>();
            foreach (string prompt in new[] { "AddPrompt", "RemovePrompt", "DeletePrompt" })
            {
                GameObject p = UiImage(go, prompt).gameObject;
                p.SetActive(false);
                prompts.Add(p);
            }
            item.contextButtons = prompts.ToArray();
            RoomParts.Node(go, "AddButton").AddComponent<Button>().onClick.AddPersistentListener(item, "AddOne");
            RoomParts.Node(go, "RemoveButton").AddComponent<Button>().onClick.AddPersistentListener(item, "DeleteOne");
            RoomParts.Node(go, "DeleteButton").AddComponent<Button>().onClick.AddPersistentListener(item, "DeleteOrb");
            return go;
        }

        /// <summary>The tooltip cards of every scene's tooltip canvas: the orb's, the relic's and the status effect's.</summary>
        public static GameObject[] TooltipPrefabs { get; private set; }

        /// <summary>A tooltip card: its title, description (a term with its parameters) and icon, the status effects' data (and damage rows for orbs).</summary>
        private static GameObject TooltipPrefab(string name, bool damageRows)
        {
            GameObject go = GameObject.CreateAsset(name);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(3f, 2f);
            Tooltip tooltip = go.AddComponent<Tooltip>();
            tooltip.Set("_titleText", RoomParts.Text(go, name + "Title"));
            TextMeshProUGUI description = RoomParts.Text(go, name + "Description");
            description.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
            description.gameObject.AddComponent<I2.Loc.Localize>();
            tooltip.Set("_descriptionText", description);
            tooltip.Set("_icon", UiImage(go, name + "Icon"));
            tooltip.Set("_statusEffectData", StatusEffectData);
            if (damageRows)
            {
                GameObject details = RoomParts.Node(go, name + "Damage");
                tooltip.Set("_damageDetails", details);
                tooltip.Set("_damageText", RoomParts.Text(details, name + "DamageText"));
                tooltip.Set("_critDamageText", RoomParts.Text(details, name + "CritText"));
            }
            return go;
        }

        /// <summary>The class characters of the character select, one a class in the enum's order.</summary>
        public static SelectableCharacter[] ClassCharacters { get; private set; }

        /// <summary>The menu's assets: the class characters and the terms of the classes, the difficulty levels, the catalog pages and the notices.</summary>
        static partial void CreateMenuAssets()
        {
            var characters = new List<SelectableCharacter>();
            foreach (Class cl in Enum.GetValues(typeof(Class)))
            {
                characters.Add(ClassCharacter(cl));
                string key = "Classes/" + cl.ToString().ToLowerInvariant();
                Term(key + "_name", cl.ToString());
                Term(key + "_desc", ClassDescriptions[(int)cl]);
            }
            ClassCharacters = characters.ToArray();
            TooltipPrefabs = new[] { TooltipPrefab("OrbTooltip", true), TooltipPrefab("RelicTooltip", false), TooltipPrefab("StatusEffectTooltip", false) };
            for (int i = 0; i < CruciballDescriptionKeys.Length; i++)
                Term("Cruciball/" + CruciballDescriptionKeys[i], CruciballDescriptions[i]);
            Term("Menu/save_data_corrupted", "Your save data was corrupted. It has been backed up and a new save started.");
            Term("Menu/common_orbs_label", "Common Orbs");
            Term("Menu/uncommon_orbs_label", "Uncommon Orbs");
            Term("Menu/rare_orbs_label", "Rare Orbs");
            Term("Menu/scenario_only_orbs_label", "Scenario Orbs");
            Term("Menu/common_relics_label", "Common Relics");
            Term("Menu/rare_relics_label", "Rare Relics");
            Term("Menu/boss_relics_label", "Boss Relics");
            Term("Menu/scenario_only_relics_label", "Scenario Relics");
        }
    }
}
