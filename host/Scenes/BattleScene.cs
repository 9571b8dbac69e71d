// The battle scene, built as its scene file holds it (blank art): the camera, the input system, the
// player (health, status effects, attack and lob clips, game over), the battle object with its
// managers and its default battle (the board, the enemies), the aim preview, the orb deck display,
// the upcoming enemies scroll, the HUD (gold, floor, fire, discard and deck buttons, the playfield),
// the boss health bar, the tooltips, the deck view and the post-battle rewards with the way on.
using Battle;
using Battle.Attacks;
using Battle.Enemies;
using Battle.StatusEffects;
using Currency;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.OrbDisplay;
using PeglinUI.PostBattle;
using PeglinUtils.Locators;
using Rewired.Integration.UnityUI;
using TMPro;
using UI;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

namespace Host
{
    public static partial class HostScenes
    {
        private static void BuildBattle() => BattleScene.Build();
    }

    public static class BattleScene
    {
        /// <summary>Where the player stands; enemies stand on the same ground to its right.</summary>
        public static readonly Vector3 PlayerPosition = new Vector3(-6f, 6.5f, 0f);
        public static readonly Vector3 LastSlotPosition = new Vector3(7f, 6.5f, 0f);

        public static void Build()
        {
            MainCamera();
            RoomParts.InputSystem("InputSystem");
            RoomParts.Tooltips();

            PlayerHealthController player = Player();
            GameObject ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, PlayerPosition.y - 0.6f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(24f, 0.2f);

            PredictionManager prediction = Prediction();
            GameObject hud = Hud(out GameObject playfield);
            BossHealthBar();
            UpcomingEnemies();

            GameObject battle = new GameObject("BattleController");
            battle.AddComponent<AudioSource>();
            AttackManager attackManager = battle.AddComponent<AttackManager>();
            attackManager.Set("_sfxAudioSource", battle.GetComponent<AudioSource>());
            battle.AddComponent<EnemyManager>();
            battle.AddComponent<TargetingManager>();
            DamageCountDisplay damageCount = battle.AddComponent<DamageCountDisplay>();
            damageCount.Set("_damageText", WorldText(battle, "DamageCount"));
            damageCount.Set("_critText", WorldText(battle, "CritCount"));
            BattleController controller = battle.AddComponent<BattleController>();

            DeckDisplay(hud);
            InventoryViewController deckView = DeckView(hud, playfield);
            PostBattleController postBattle = PostBattle(controller);

            GameObject lastSlot = new GameObject("LastSlotSpawnLocation");
            lastSlot.transform.position = LastSlotPosition;
            controller.Set("_cruciballManager", GameAssets.CruciballManager);
            controller.Set("_deckManager", GameAssets.DeckManager);
            controller.Set("_relicManager", GameAssets.RelicManager);
            controller.Set("_predictionManager", prediction);
            controller.Set("_navigationOrb", GameAssets.BattleNavigationOrb);
            controller.Set("_playerTransform", player.transform);
            controller.Set("_postBattleController", postBattle);
            controller.Set("_lastSlotSpawnLocation", lastSlot.transform);
            controller.Set("_statusEffectData", GameAssets.StatusEffectData);
            controller.Set("_tossableBombPrefab", GameAssets.TossableBomb);
            controller.Set("_tossableRiggedBombPrefab", GameAssets.TossableRiggedBomb);
            controller.Set("_discardOrbClip", new AudioClip { name = "Discard" });
            // The battle when the scene is opened on its own: the board, its frame and the enemies
            // of the easy battle.
            controller.Set("_debugPegBoards", new[] { GameAssets.BattleFrame });
            controller.Set("_debugBackground", GameAssets.BattleBackground);
            controller.Set("_pegLayout", GameAssets.BattleBoard);
            controller.Set("_waveGroups", GameAssets.EasyBattle.waveGroups);
            controller.Set("_starterSpawns", GameAssets.EasyBattle.starterSpawns);
            // The host's account of the battle.
            new GameObject("BattleReport").AddComponent<BattleReport>();
            HostParts.BattleParts(controller, player.GameOverObj, GameAssets.BossEnemy);
            ExtraParts.Battle(hud, playfield, player.gameObject);
        }

        /// <summary>The main camera with its shaker, its way back after a shake and the damage vignette.</summary>
        private static void MainCamera()
        {
            GameObject go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.AddComponent<Camera>();
            PostProcessVolume volume = go.AddComponent<PostProcessVolume>();
            volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            volume.profile.AddSettings<Vignette>();
            go.AddComponent<ScreenShaker>();
            go.AddComponent<ReturnCameraToDefaultPos>();
        }

        /// <summary>
        /// The player: its health bar and texts, its status effect icons, its animations (the
        /// attack clip lets the attack go half-way, the lob clip the bombs) and sounds, and the game
        /// over screen that leads to the lose scene when its clip ends.
        /// </summary>
        private static PlayerHealthController Player()
        {
            GameObject go = new GameObject("Player") { tag = "Player" };
            go.transform.position = PlayerPosition;
            Animator animator = go.AddComponent<Animator>();
            RuntimeAnimatorController clips = new RuntimeAnimatorController();
            clips.AddState("idle", new AnimationClip { length = 1f, isLooping = true });
            clips.AddState("attack", new AnimationClip
            {
                length = 0.4f,
                events = new[] { new AnimationEvent { time = 0.2f, functionName = "AttackFirePoint" } },
            }, "idle");
            clips.AddState("lob", new AnimationClip
            {
                length = 0.4f,
                events = new[] { new AnimationEvent { time = 0.2f, functionName = "BombLobPoint" } },
            }, "idle");
            clips.AddState("dead", new AnimationClip { length = 1f });
            clips.AddParameter("attack", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("lob", AnimatorControllerParameterType.Trigger);
            clips.AddParameter("dead", AnimatorControllerParameterType.Bool);
            animator.runtimeAnimatorController = clips;
            go.AddComponent<AudioSource>();
            go.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            PlayerHealthController player = go.AddComponent<PlayerHealthController>();
            go.AddComponent<PeglinBattleAnimationController>();
            GameObject canvas = go.CreateChild("PlayerCanvas");
            canvas.AddComponent<Canvas>();
            GameObject healthBar = canvas.CreateChild("PlayerHealthBar");

            GameObject floatingText = GameObject.CreateAsset("PlayerFloatingText");
            floatingText.AddComponent<TextMeshProUGUI>();
            floatingText.AddComponent<FloatingText>();

            player.Set("_playerHealth", GameAssets.PlayerHealth);
            player.Set("_maxPlayerHealth", GameAssets.PlayerMaxHealth);
            player.Set("_relicManager", GameAssets.RelicManager);
            player.Set("_cruciballManager", GameAssets.CruciballManager);
            player.Set("_damageFloatingTextPrefab", floatingText);
            player.Set("_damageFloatingTextStartPos", canvas.CreateChild("TextStart").AddComponent<RectTransform>());
            player.Set("_healthText", canvas.CreateChild("PlayerHealthText").AddComponent<TextMeshProUGUI>());
            player.Set("_barScript", GameAssets.HealthBar(healthBar));
            player.Set("_sfxSource", go.GetComponent<AudioSource>());
            player.Set("_playerSfx", ScriptableObject.CreateInstance<PlayerSfx>());
            GameObject heal = go.CreateChild("HealAnim");
            heal.SetActive(false);
            player.Set("HealParticleAnim", heal);
            player.GameOverObj = EndScreen("GameOver", "LoadLoseScene");
            GameObject status = canvas.CreateChild("PlayerStatusEffects");
            status.transform.localPosition = new Vector3(0f, -0.9f, 0f);
            GameAssets.StatusIcons(status);
            return player;
        }

        /// <summary>
        /// An end screen (off until shown): its clip plays for two seconds, then calls the end
        /// scene loader as the timeline does.
        /// </summary>
        private static GameObject EndScreen(string name, string loader)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent<LoadEndScenes>();
            RuntimeAnimatorController clip = new RuntimeAnimatorController();
            clip.AddState("play", new AnimationClip
            {
                length = 2f,
                events = new[] { new AnimationEvent { time = 2f, functionName = loader } },
            });
            go.AddComponent<Animator>().runtimeAnimatorController = clip;
            TextMeshProUGUI text = go.CreateChild("Title").AddComponent<TextMeshProUGUI>();
            text.text = name == "GameOver" ? "Game Over" : "Victory";
            return go;
        }

        /// <summary>The aim preview: its line, and the marker shown where the aimed ball would bounce.</summary>
        private static PredictionManager Prediction()
        {
            GameObject go = new GameObject("PredictionManager");
            LineRenderer line = go.AddComponent<LineRenderer>();
            line.material = new Material(Shader.Find("AimLine"));
            line.enabled = false;
            PredictionManager prediction = go.AddComponent<PredictionManager>();
            GameObject marker = GameObject.CreateAsset("BounceIndicator");
            marker.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            prediction.Set("BounceIndicatorPrefab", marker);
            return prediction;
        }

        /// <summary>
        /// The HUD canvas: the playfield (a press there fires, a drag aims), the fire, discard and
        /// deck buttons, and the gold and floor counters.
        /// </summary>
        private static GameObject Hud(out GameObject playfield)
        {
            GameObject hud = new GameObject("BattleHUD");
            hud.AddComponent<Canvas>();
            playfield = RoomParts.Node(hud, "Playfield");
            playfield.AddComponent<Image>();
            playfield.AddComponent<PlayfieldMouseDetector>();

            GameObject fire = RoomParts.Node(hud, "FireButton");
            fire.AddComponent<Image>();
            fire.AddComponent<Button>();
            fire.AddComponent<PachinkoFireButton>();

            GameObject discard = RoomParts.Node(hud, "DiscardButton");
            discard.AddComponent<Image>();
            discard.AddComponent<OrbDiscardButton>();

            GameObject info = new GameObject("PlayerInfo");
            info.AddComponent<Canvas>();
            PlayerInfoUI playerInfo = info.AddComponent<PlayerInfoUI>();
            playerInfo.goldText = RoomParts.Node(info, "GoldText").AddComponent<TextMeshProUGUI>();
            playerInfo.goldChangeText = RoomParts.Node(info, "GoldChangeText").AddComponent<TextMeshProUGUI>();
            playerInfo.goldChangeText.gameObject.SetActive(false);
            playerInfo.floorText = RoomParts.Node(info, "FloorText").AddComponent<TextMeshProUGUI>();
            playerInfo.cruciballText = RoomParts.Node(info, "CruciballText").AddComponent<TextMeshProUGUI>();
            playerInfo.mapTitle = RoomParts.Node(info, "MapTitle");
            playerInfo.mapTitleText = RoomParts.Node(playerInfo.mapTitle, "MapTitleText").AddComponent<TextMeshProUGUI>();
            playerInfo.mapTitle.SetActive(false);
            return hud;
        }

        /// <summary>The bars a boss takes (it has none of its own): its icon, fill and numbers.</summary>
        private static void BossHealthBar()
        {
            GameObject go = new GameObject("BossHealthBars") { tag = "BossHealthBar" };
            go.AddComponent<Canvas>();
            for (int i = 0; i < 2; i++)
            {
                GameObject bar = RoomParts.Node(go, "BossHealthBar" + (i + 1));
                bar.AddComponent<CanvasGroup>().alpha = 0f;
                GameAssets.HealthBar(bar);
                RoomParts.Node(bar, "BossHealthText").AddComponent<TextMeshProUGUI>();
                RoomParts.Node(bar, "BossIcon").AddComponent<Image>().gameObject.AddComponent<BossHealthBarIconLocator>();
            }
        }

        /// <summary>The scroll of enemies still to come, rolled up and down as they arrive.</summary>
        private static void UpcomingEnemies()
        {
            GameObject go = new GameObject("UpcomingEnemies");
            go.AddComponent<Canvas>();
            go.AddComponent<UpcomingEnemyViewLocator>();
            EnemyInfoManager manager = go.AddComponent<EnemyInfoManager>();
            GameObject element = GameObject.CreateAsset("EnemyInfoElement");
            element.AddComponent<RectTransform>();
            EnemyInfoElement info = element.AddComponent<EnemyInfoElement>();
            info.Set("_enemyImage", element.CreateChild("EnemyImage").AddComponent<Image>());
            manager.Set("_enemyInfoElementPrefab", info);
            manager.Set("_moreUpcomingEnemiesIndicator", RoomParts.Node(go, "MoreEnemies").AddComponent<TextMeshProUGUI>());
            manager.Set("_enemyInfoContainer", RoomParts.Node(go, "EnemyInfoContainer").transform);
            manager._scrollAnim = go.AddComponent<Animator>();
            manager._mask = RoomParts.Node(go, "ScrollMask").AddComponent<Mask>();
        }

        /// <summary>
        /// The orb deck on the right: the plunger holding the orbs still to draw, the slot of the
        /// orb in play with its level ring, and the card an orb shows while hovered.
        /// </summary>
        private static void DeckDisplay(GameObject hud)
        {
            GameObject go = new GameObject("OrbDeckDisplay");
            go.transform.position = new Vector3(10f, 0f, 0f);
            DeckInfoManager manager = go.AddComponent<DeckInfoManager>();
            GameObject top = go.CreateChild("Top");
            top.transform.position = new Vector3(10f, 3f, 0f);
            GameObject plungerParent = go.CreateChild("Plunger");
            plungerParent.transform.position = new Vector3(10f, 3f, 0f);
            GameObject plunger = plungerParent.CreateChild("PlungerTop");
            GameObject plungerGraphic = plungerParent.CreateChild("PlungerGraphic");
            plungerGraphic.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            GameObject current = go.CreateChild("CurrentOrb");
            current.transform.position = new Vector3(10f, 4.5f, 0f);
            SpriteRenderer ring = current.AddComponent<SpriteRenderer>();

            GameObject widget = GameObject.CreateAsset("OrbInfoWidget");
            widget.AddComponent<RectTransform>();
            OrbInfoWidget card = widget.AddComponent<OrbInfoWidget>();
            card.Set("_nameText", RoomParts.Node(widget, "OrbName").AddComponent<TextMeshProUGUI>());
            card.Set("_descriptionText", RoomParts.Node(widget, "OrbDescription").AddComponent<TextMeshProUGUI>());
            card.Set("_damageText", RoomParts.Node(widget, "OrbDamage").AddComponent<TextMeshProUGUI>());
            card.Set("_critDamageText", RoomParts.Node(widget, "OrbCritDamage").AddComponent<TextMeshProUGUI>());

            GameObject display = GameObject.CreateAsset("UpcomingOrb");
            display.AddComponent<SpriteRenderer>();
            display.AddComponent<CircleCollider2D>().radius = 0.4f;
            display.AddComponent<Animator>();
            UpcomingOrbDisplay orb = display.AddComponent<UpcomingOrbDisplay>();
            GameObject text = display.CreateChild("PersistText");
            text.AddComponent<Canvas>();
            orb.Set("_textCanvas", text.AddComponent<CanvasGroup>());
            RoomParts.Node(text, "PersistCount").AddComponent<TextMeshProUGUI>();
            orb.Set("_levelSpecificFrame", display.CreateChild("LevelFrame").AddComponent<SpriteRenderer>());
            orb.Set("_orbLevel2Sprite", GameAssets.BlankSprite());
            orb.Set("_orbLevel3Sprite", GameAssets.BlankSprite());
            GameObject mask = display.CreateChild("LevelMask");
            mask.SetActive(false);
            orb.Set("_mainOrbLevelFrameMask", mask);
            orb.Set("_infoWidgetPrefab", widget);

            GameObject infoCanvas = RoomParts.Node(hud, "OrbInfoCanvas");
            manager.Set("_orbLevelDisplaySprites", new[] { GameAssets.BlankSprite(), GameAssets.BlankSprite(), GameAssets.BlankSprite() });
            manager.Set("_displayObjectPrefab", display);
            manager.Set("_topTransform", top.transform);
            manager.Set("_plungerTransform", plunger.transform);
            manager.Set("_currentOrbDisplayPos", current.transform);
            manager.Set("_deckManager", GameAssets.DeckManager);
            manager.Set("_ballInfoCanvas", infoCanvas.AddComponent<Canvas>());
            manager.Set("_plungerGraphic", plungerGraphic.transform);
            manager.Set("_currentOrbLevelRingRenderer", ring);
        }

        /// <summary>
        /// The deck view: the deck button opens the grid of the deck's orbs; an orb clicked there
        /// shows in the confirmation panel; back closes it.
        /// </summary>
        private static InventoryViewController DeckView(GameObject hud, GameObject playfield)
        {
            GameObject go = new GameObject("DeckView");
            go.AddComponent<Canvas>();
            InventoryViewController view = go.AddComponent<InventoryViewController>();
            GameObject container = RoomParts.Node(go, "DeckContainer");
            container.SetActive(false);
            InventoryGridPopulator grid = RoomParts.Node(container, "DeckGrid").AddComponent<InventoryGridPopulator>();
            grid.deckManager = GameAssets.DeckManager;
            grid.relicManager = GameAssets.RelicManager;
            grid.cruciballManager = GameAssets.CruciballManager;
            grid.upgradeOptionPrefab = PostBattleCanvasBuilder.OrbOptionPrefab("DeckOrb", false);
            Button back = RoomParts.Node(container, "DeckBackButton").AddComponent<Button>();
            back.onClick.AddPersistentListener(view, "HideInventory");
            view.deckManager = GameAssets.DeckManager;
            view.Set("_mainContainer", container);
            view.inventoryGridPopulator = grid;
            view.upgradeConfirmationPanel = RoomParts.ConfirmationPanel(go, false, "DeckOrbPanel");
            view.backButton = back;
            view.playfieldMouseDetector = playfield;

            GameObject deckButton = RoomParts.Node(hud, "DeckButton");
            deckButton.AddComponent<Image>();
            deckButton.AddComponent<Button>().onClick.AddPersistentListener(view, "DeckButtonPressed");
            return view;
        }

        /// <summary>
        /// The rewards after a win (off until then): the upgrade canvas, the win timeline of the
        /// last node, and the two rows of slots the navigation ball falls into.
        /// </summary>
        private static PostBattleController PostBattle(BattleController battle)
        {
            GameObject go = new GameObject("PostBattleController");
            go.SetActive(false);
            PostBattleController post = go.AddComponent<PostBattleController>();
            BattleUpgradeCanvas canvas = PostBattleCanvasBuilder.Build(null, GameAssets.DeckManager, GameAssets.RelicManager, GameAssets.CruciballManager);
            post.upgradeOptionsCanvas = canvas.gameObject;
            post.winTimeline = EndScreen("WinTimeline", "LoadWinScene");
            post.Set("_battleController", battle);
            post.Set("_deckManager", GameAssets.DeckManager);
            post.Set("_leftSlotManager", Slots("LeftSlots", -1));
            post.Set("_rightSlotManager", Slots("RightSlots", 1));
            return post;
        }

        /// <summary>A row of slot triggers under the board on one side (off until navigation).</summary>
        private static SlotManager Slots(string name, int side)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            SlotManager manager = go.AddComponent<SlotManager>();
            for (int i = 0; i < 2; i++)
            {
                int index = side < 0 ? i : 3 + i;
                GameObject slot = go.CreateChild("Slot" + index);
                slot.transform.position = new Vector3(side * (2f + 3f * i), -6f, 0f);
                slot.AddComponent<BoxCollider2D>().isTrigger = true;
                slot.GetComponent<BoxCollider2D>().size = new Vector2(2.5f, 0.5f);
                SlotTrigger trigger = slot.AddComponent<SlotTrigger>();
                trigger.index = index;
                trigger.icon = slot.CreateChild("Icon").AddComponent<SpriteRenderer>();
            }
            return manager;
        }

        /// <summary>A number shown over the board (the damage count, the crit text), hidden until shown.</summary>
        private static TextMeshPro WorldText(GameObject parent, string name)
        {
            GameObject go = parent.CreateChild(name);
            go.SetActive(false);
            return go.AddComponent<TextMeshPro>();
        }
    }
}
