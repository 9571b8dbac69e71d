// The smaller parts that the scene files hold beside the jobs' own objects (blank art), each built
// where its callers put it: the stats counter of the first scene; the menu sounds, the global
// localization holder and the store's status line of every scene; the settings' option assets and
// row backgrounds; the title's intro fade and its clean-up of a map left from a quit run; the
// battle's conditional fire button, slime checker and the player's emote and class look; the post
// battle relic buttons' selection arrows; the map's tag, preview, class look and a doodad; the
// shop board's bonus chest, the scenario's answer buttons and doodad, the minigame's chooser.
using Achievements;
using Battle;
using I2.Loc;
using LORVENEX.Scenarios;
using Map.MinimapView;
using Peglin;
using Peglin.Achievements;
using Peglin.ClassSystem;
using PeglinLocalization;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using PeglinUI.SettingsMenu.Options;
using PixelCrushers.DialogueSystem;
using Scenarios.DoodadInteractions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Worldmap;

namespace Host
{
    public static class ExtraParts
    {
        private const string Terms =
            "Key,English [en],French [fr]\n" +
            "Menu/ControlMode,Control mode,Mode de contrôle\n" +
            "Menu/MusicLevel,Music level,Niveau de la musique\n" +
            "Options/ClickToFire,Click to fire,Cliquer pour tirer\n" +
            "Options/ClickToAimMode,Click to aim,Cliquer pour viser\n" +
            "Options/Medium,Medium,Moyen\n";

        /// <summary>The first scene: the count of enemies killed, kept for the whole session.</summary>
        public static void Init()
        {
            new GameObject("StatsController").AddComponent<StatsController>();
        }

        /// <summary>
        /// Every scene: the menu sounds (click, hover pitched by its note, invalid choice), the
        /// global localization parameters and the store's status line naming the scene.
        /// </summary>
        public static void Managers()
        {
            GameObject go = new GameObject("UIAudioManager");
            go.AddComponent<UIAudioManager>()
                .Set("_sfxAudioSource", go.AddComponent<AudioSource>())
                .Set("_hoverAudioSource", go.CreateChild("HoverAudio").AddComponent<AudioSource>())
                .Set("_clickSfx", new AudioClip { name = "ui_click", length = 0.1f })
                .Set("_hoverSfx", new AudioClip { name = "ui_hover", length = 0.1f })
                .Set("_invalidSelectionSfx", new AudioClip { name = "ui_invalid", length = 0.2f });
            new GameObject("GlobalLocalizationParams").AddComponent<GlobalLocalizationParams>();
            new GameObject("RichPresence").AddComponent<SteamRichPresence>().Message = "#Status_" + SceneManager.GetActiveScene().name;
        }

        /// <summary>
        /// The settings menu's option assets with their carousels (the control mode, click to fire
        /// or to aim; the music level, setting the music volume through the pause menu), and the
        /// alternating backgrounds of its option rows.
        /// </summary>
        public static void Settings(SettingsManager settings, GameObject menu, PauseMenu pauseMenu)
        {
            LocalizationManager.LoadCsv(Terms);
            ControlModeOption controlMode = ScriptableObject.CreateInstance<ControlModeOption>();
            controlMode.name = "ControlMode";
            controlMode.locStrings = new[] { "Options/ClickToFire", "Options/ClickToAimMode" };
            FloatOption musicLevel = ScriptableObject.CreateInstance<FloatOption>();
            musicLevel.name = "MusicLevel";
            musicLevel.locStrings = new[] { "Options/Low", "Options/Medium", "Options/Full" };
            musicLevel.floatValues = new[] { 0.1f, 0.25f, 0.5f };
            musicLevel.changeSettingAction.AddPersistentListener(pauseMenu, "UpdateBGMVol");

            System.Reflection.FieldInfo field = typeof(SettingsManager).GetField("_optionCarousels", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            System.Array old = (System.Array)field.GetValue(settings);
            System.Array pairs = System.Array.CreateInstance(old.GetType().GetElementType(), old.Length + 2);
            old.CopyTo(pairs, 0);
            pairs.SetValue(OptionPair(pairs, controlMode, Carousel(menu, "ControlMode")), old.Length);
            pairs.SetValue(OptionPair(pairs, musicLevel, Carousel(menu, "MusicLevel")), old.Length + 1);
            field.SetValue(settings, pairs);

            foreach (CarouselOptions row in menu.GetComponentsInChildren<CarouselOptions>(true))
                row.gameObject.AddComponent<Image>();
            menu.AddComponent<ToggleOptionBackgroundImage>();
        }

        private static object OptionPair(System.Array pairs, Option option, CarouselOptionsInt carousel)
        {
            object pair = System.Activator.CreateInstance(pairs.GetType().GetElementType());
            return pair.Set("option", option).Set("carousel", carousel);
        }

        private static CarouselOptionsInt Carousel(GameObject menu, string name)
        {
            GameObject go = HostParts.Row(menu.CreateChild(name));
            GameObject label = go.CreateChild(name + "Label");
            label.AddComponent<TextMeshProUGUI>();
            label.AddComponent<Localize>().mTerm = "Menu/" + name;
            CarouselOptionsInt carousel = go.AddComponent<CarouselOptionsInt>();
            carousel.Set("_leftArrow", go.CreateChild(name + "Left").AddComponent<Button>())
                .Set("_rightArrow", go.CreateChild(name + "Right").AddComponent<Button>())
                .Set("_optionText", go.CreateChild(name + "Text").AddComponent<TextMeshProUGUI>());
            return carousel;
        }

        /// <summary>
        /// The title screen: the fade from black as it opens, the removal of a map controller that
        /// a run quit to the menu left behind, and the other store's unlocker beside the debug one.
        /// </summary>
        public static void MainMenu(GameObject fadeCanvas)
        {
            Image fade = GameAssets.UiImage(fadeCanvas, "IntroFade");
            fade.color = Color.black;
            fade.gameObject.AddComponent<FadeInAndHide>();
            new GameObject("DestroyLeftoverMap").AddComponent<DestroyObjectsWithTag>().tagToDestroy = "MapController";

            GameObject debug = GameObject.Find("DebugCanvas");
            GogStatsManager gog = debug.AddComponent<GogStatsManager>();
            GameObject check = debug.CreateChild("CheckGogAchievementDataButton");
            check.AddComponent<Button>().onClick.AddPersistentListener(gog, "SetupAchievementData");
        }

        /// <summary>
        /// The battle: the fire button on its own canvas, shown only while a shot waits for its
        /// confirmation, its image dipping while pressed; the checker of slime pegs hit in a row;
        /// the player's emote (the boss that eats it makes it exclaim) and its class's look.
        /// </summary>
        public static void Battle(GameObject hud, GameObject playfield, GameObject player)
        {
            GameObject fire = hud.transform.Find("FireButton").gameObject;
            fire.AddComponent<Canvas>();
            fire.AddComponent<ConditionalFireButton>().Set("_mouseDetector", playfield.GetComponent<PlayfieldMouseDetector>());
            ImageReactToButtonPressDepress react = fire.AddComponent<ImageReactToButtonPressDepress>();
            EventTrigger trigger = fire.AddComponent<EventTrigger>();
            foreach ((EventTriggerType type, string method) in new[] { (EventTriggerType.PointerDown, "Press"), (EventTriggerType.PointerUp, "Depress"),
                (EventTriggerType.Select, "Select"), (EventTriggerType.Deselect, "Deselect") })
            {
                EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
                entry.callback.AddPersistentListener(react, method);
                trigger.triggers.Add(entry);
            }

            new GameObject("SlimeHitsAchievementChecker").AddComponent<SlimeHitsAchievementChecker>();

            GameObject emote = player.CreateChild("Emote");
            emote.transform.localPosition = new Vector3(0f, 1.2f, 0f);
            TextMeshPro emoteText = emote.AddComponent<TextMeshPro>();
            emote.SetActive(false);
            player.AddComponent<Emoter>()._emoteText = emoteText;
            ClassLook(player);
        }

        /// <summary>A relic choice after a battle: the arrow under it while it is selected, and its icon's hover.</summary>
        public static void RelicChoice(GameObject choice, GameObject icon)
        {
            GameObject arrow = choice.transform.parent.gameObject.CreateChild(choice.name + "Arrow");
            arrow.transform.position = choice.transform.position + new Vector3(0f, -1f, 0f);
            choice.AddComponent<RelicButtonHandleInput>().selectionArrow = arrow.AddComponent<RectTransform>();
            arrow.SetActive(false);
            icon.AddComponent<MouseOverDetector>();
        }

        /// <summary>
        /// A map: the controller tagged as the code finds it, with its (closed) preview; the player's
        /// class look and walk speed following its descent; a butterfly that bobs and turns.
        /// </summary>
        public static void Map(GameObject controller, GameObject player)
        {
            controller.tag = "MapController";
            GameObject preview = controller.CreateChild("MapPreview");
            preview.SetActive(false);
            controller.AddComponent<MapPreviewOpenClose>().Set("_previewContainer", preview);
            ClassLook(player);
            player.AddComponent<ChangeAnimSpeedByVertSpeed>();

            GameObject butterfly = new GameObject("Butterfly");
            butterfly.transform.position = new Vector3(3f, -1.5f, 0f);
            butterfly.AddComponent<SpriteRenderer>();
            RuntimeAnimatorController flight = new RuntimeAnimatorController();
            flight.AddState("Flutter", new AnimationClip { length = 1.5f }, "Flip");
            flight.AddState("Flip", new AnimationClip { length = 0.25f }, "Flutter");
            butterfly.AddComponent<Animator>().runtimeAnimatorController = flight;
            butterfly.AddComponent<FlipOnAnim>();
            butterfly.AddComponent<SinMove>();
            // Its wings: a four-cornered shape cut from its texture.
            butterfly.AddComponent<SpriteShapeTest>().Texture = new Texture2D(16, 16);
        }

        /// <summary>A map node: the lines to its children drawn while debugging.</summary>
        public static void Node(MapNode node)
        {
            node.gameObject.AddComponent<MapNodeDebugRenderer>();
        }

        /// <summary>The shop's navigation board: clearing its bombs robs the store for a bonus chest.</summary>
        public static void Shop(NavOnlyController nav)
        {
            GameObject go = nav.gameObject.CreateChild("BonusChest");
            go.AddComponent<AudioSource>();
            go.AddComponent<ScenarioNavigationBonusChest>().Set("_bonusChestSound", new AudioClip { name = "bonus_chest", length = 1f });
        }

        /// <summary>
        /// The scenario: the answer buttons of the dialogue's response menu (text, pointer image,
        /// controller highlight), and the campfire that flares when an orb is given.
        /// </summary>
        public static void TextScenario(GameObject canvas)
        {
            GameObject menuObject = RoomParts.Node(canvas, "ResponseMenu");
            StandardUIMenuPanel menu = menuObject.AddComponent<StandardUIMenuPanel>();
            // As many buttons as the most responses a line offers (the wanderer's seven).
            menu.buttons = new ScenarioAnswerButton[7];
            for (int i = 0; i < menu.buttons.Length; i++)
            {
                GameObject go = RoomParts.Node(menuObject, "AnswerButton" + (i + 1));
                go.transform.position = new Vector3(0f, -1f - 0.5f * i, 0f);
                go.AddComponent<Image>();
                Button button = go.AddComponent<Button>();
                button.onClick.AddPersistentListener(menu, "Choose", i + 1);
                ScenarioAnswerButton answer = go.AddComponent<ScenarioAnswerButton>();
                answer.index = i;
                answer.buttonTextContainer = RoomParts.Text(go, "AnswerText" + (i + 1));
                answer.pointerImage = RoomParts.Node(go, "AnswerPointer" + (i + 1)).AddComponent<Image>();
                answer.controllerButtonImage = RoomParts.Node(go, "AnswerHighlight" + (i + 1)).AddComponent<Image>();
                answer.controllerButtonImage.gameObject.SetActive(false);
                go.SetActive(false);
                menu.buttons[i] = answer;
            }
            // Under controller input the first answer is selected when nothing shown is.
            menu.buttons[0].gameObject.AddComponent<EnsureButtonSelectable>();

            GameObject fire = new GameObject("Campfire");
            fire.transform.position = new Vector3(-3f, 1f, 0f);
            fire.AddComponent<SpriteRenderer>().sprite = GameAssets.BlankSprite();
            RuntimeAnimatorController flames = new RuntimeAnimatorController();
            flames.AddState("Burn", new AnimationClip { length = 1f, isLooping = true });
            flames.AddState("OrbAccepted", new AnimationClip { length = 0.5f }, "Burn");
            flames.AddParameter("OrbAccepted", AnimatorControllerParameterType.Trigger);
            fire.AddComponent<Animator>().runtimeAnimatorController = flames;
            fire.AddComponent<UpdateAnimatorFromScenarioEvent>();
        }

        /// <summary>The minigame's chooser of the next node: two slots, left and right.</summary>
        public static void PegMinigame(GameObject manager)
        {
            manager.AddComponent<PegMinigameChooserItem>().NumberOfSlots = 2;
        }

        /// <summary>The player's look for each class (placeholder art: the same clips, a sprite named for the class).</summary>
        private static void ClassLook(GameObject avatar)
        {
            RuntimeAnimatorController clips = avatar.GetComponent<Animator>().runtimeAnimatorController;
            PeglinClassAnimationSwitcher look = avatar.AddComponent<PeglinClassAnimationSwitcher>();
            look.peglinAnimationController = look.balladinAnimationController = clips;
            look.roundrelAnimationController = look.spinventorAnimationController = clips;
            look.peglinBaseSprite = Named(Class.Peglin);
            look.balladinBaseSprite = Named(Class.Balladin);
            look.roundrelBaseSprite = Named(Class.Roundrel);
            look.spinventorBaseSprite = Named(Class.Spinventor);
            look.cruciballManager = GameAssets.CruciballManager;
        }

        private static Sprite Named(Class playerClass)
        {
            Sprite sprite = GameAssets.BlankSprite();
            sprite.name = playerClass.ToString();
            return sprite;
        }
    }
}
