// The main menu scene (title, class select, difficulty, loadout, purchase gate, demo mode), built
// as its scene file holds it: the title canvas, the run configuration canvas (character select with
// the difficulty wheel, and the loadout screens), the class characters in the world, the input
// system, the store and demo managers, the tooltips and the notice panel.
using Battle.PegBehaviour;
using E;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.LoadoutManager;
using PeglinUI.MainMenu;
using PeglinUI.MainMenu.Cruciball;
using PeglinUI.SettingsMenu;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Host
{
    public static partial class HostScenes
    {
        /// <summary>
        /// Builds the menu scene in dependency order: the particle toggle and the character
        /// controller come first because the play button, the wheel and the loadout are all handed
        /// those same instances. ExtraParts.MainMenu, called last, finds "DebugCanvas" by name and
        /// adds to it without a null check, so that object must exist when it runs.
        /// </summary>
        private static void BuildMainMenu()
        {
            // The camera is made first, before LoadoutScreens reads Camera.main once while the
            // scene is being built.
            RoomParts.MainCamera();
            RoomParts.InputSystem("InputSystem");
            new GameObject("IAPManager").AddComponent<IAPManager>();
            new GameObject("ReleaseDemoManager").AddComponent<ReleaseDemoManager>();
            RoomParts.Tooltips();
            // The notice panel gets its own canvas, separate from the title and run configuration
            // canvases.
            MenuModalPanel();

            GameObject particles = new GameObject("CruciballParticles");
            particles.AddComponent<ParticleSystem>();
            particles.AddComponent<ParticleSystemRenderer>();
            // This single toggle instance is shared: the play button, the wheel's selector and the
            // loadout manager each get a reference to it.
            CruciballParticleToggle particleToggle = particles.AddComponent<CruciballParticleToggle>();

            // The class characters stand in the world below the title, where the camera moves to.
            GameObject characterRow = new GameObject("CharacterSelect");
            characterRow.transform.position = new Vector3(-4.5f, 1f, 0f);
            CharacterSelectController characters = characterRow.AddComponent<CharacterSelectController>();
            // The controller takes its class characters from GameAssets, so the same list feeds
            // the class info, the wheel and the loadout that reference this controller.
            characters.characterSelectPrefabs = GameAssets.ClassCharacters;
            OrbDrop();

            // The run configuration canvas first, so the title's references to it exist.
            GameObject runConfig = new GameObject("RunConfigCanvas");
            // The canvas starts inactive, so every object built under it later also starts
            // inactive in the hierarchy until it is switched on.
            runConfig.SetActive(false);
            runConfig.AddComponent<Canvas>();
            CanvasGroup runConfigGroup = runConfig.AddComponent<CanvasGroup>();
            LoadoutManager loadout = runConfig.AddComponent<LoadoutManager>();
            // It wakes with character select (so it follows each class change) but is switched on
            // only while the loadout is open, so its OnEnable takes Cancel's snapshot as it opens.
            loadout.enabled = false;

            // The title canvas stays active; its CanvasGroup is handed to the play button as the
            // main group, beside the run configuration group.
            GameObject title = new GameObject("TitleCanvas");
            title.AddComponent<Canvas>();
            CanvasGroup titleGroup = title.AddComponent<CanvasGroup>();
            GameObject fadeCanvas = new GameObject("FadeCanvas");
            fadeCanvas.AddComponent<Canvas>();
            Image fadePanel = GameAssets.UiImage(fadeCanvas, "FadePanel");
            // The fade panel is black at zero alpha and inactive, so it is invisible until the
            // play button uses it. ExtraParts later adds an opaque IntroFade to this same canvas.
            fadePanel.color = new Color(0f, 0f, 0f, 0f);
            fadePanel.gameObject.SetActive(false);

            // The title buttons form one column one unit apart: Play at y 0, Continue at -1,
            // Unlock at -2 and Restore at -3. Navigation by position then moves straight down the
            // list.
            Button play = MenuButton(title, "PlayButton", "Play", 0f, 0f);
            play.gameObject.AddComponent<E.DOTweenSinWaveText>();
            play.gameObject.AddComponent<EnsureButtonSelectable>();
            PlayButton playButton = play.gameObject.AddComponent<PlayButton>();
            // The listener names a method as a string, so renaming MovetoCharacterSelect on
            // PlayButton breaks this wiring without a compile error.
            play.onClick.AddPersistentListener(playButton, "MovetoCharacterSelect");
            Button continueButton = MenuButton(title, "ContinueButton", "Continue", 0f, -1f);
            // Continue calls into the play button, and the play button also holds this same button
            // in its continueButton field.
            continueButton.onClick.AddPersistentListener(playButton, "ContinueClicked");
            playButton.fade = true;
            playButton.fadePanel = fadePanel;
            playButton.LoadMap = GameAssets.LoadMapData;
            playButton._mainCanvasGroup = titleGroup;
            playButton._characterSelectGroup = runConfigGroup;
            playButton.continueButton = continueButton;
            playButton.CruciballParticleSystem = particleToggle;

            Button unlock = MenuButton(title, "UnlockFullGameButton", "Unlock the full game", 0f, -2f);
            MainMenuIAPButtonController iapButtons = title.AddComponent<MainMenuIAPButtonController>();
            CodelessIAPButton purchase = unlock.gameObject.AddComponent<CodelessIAPButton>();
            // The purchase outcome is routed to the controller on the title canvas. Success and
            // failure go to separate methods.
            purchase.productId = "peglin_full_game";
            purchase.onPurchaseComplete.AddPersistentListener(iapButtons, "PurchaseSuccessful");
            purchase.onPurchaseFailed.AddPersistentListener(iapButtons, "PurchaseFailed");
            iapButtons.FullGameUnlockButton = unlock;
            // Restore purchases gets no click listener here; only the controller's reference is
            // set.
            iapButtons.RestorePurchasesButton = MenuButton(title, "RestorePurchasesButton", "Restore purchases", 0f, -3f);

            // CharacterSelectPanel must run first because it sets the loadout's warning and
            // character references. LoadoutScreens then fills the rest of the same LoadoutManager.
            CharacterSelectPanel(runConfig, characters, particleToggle, playButton, loadout);
            LoadoutScreens(runConfig, loadout, characters, particleToggle);
            // The music, options, how-to-play pages and debug helpers around the menus.
            HostParts.MainMenuParts();
            ExtraParts.MainMenu(fadeCanvas);
        }

        /// <summary>
        /// The character select: the arrows, the class's texts, the difficulty wheel and its toggle,
        /// the custom loadout button and its warning, start and back.
        /// </summary>
        private static void CharacterSelectPanel(GameObject runConfig, CharacterSelectController characters,
            CruciballParticleToggle particleToggle, PlayButton playButton, LoadoutManager loadout)
        {
            GameObject panel = RoomParts.Node(runConfig, "CharacterSelectPanel");
            // The panel's CanvasGroup is read back later with GetComponent and given to the
            // loadout as characterSelectCanvasGroup.
            panel.AddComponent<CanvasGroup>();
            // The arrows sit three units either side of centre, on the same row, and scroll the
            // shared CharacterSelectController.
            characters.leftArrow = MenuButton(panel, "LeftArrow", "<", -3f, 0f);
            characters.leftArrow.onClick.AddPersistentListener(characters, "ScrollClassLeft");
            characters.rightArrow = MenuButton(panel, "RightArrow", ">", 3f, 0f);
            characters.rightArrow.onClick.AddPersistentListener(characters, "ScrollClassRight");

            GameObject info = RoomParts.Node(panel, "ClassInfo");
            // Each class text is a separate Text node under ClassInfo. The updater reads the
            // selected class from the shared controller.
            UpdateCharacterInfo classInfo = info.AddComponent<UpdateCharacterInfo>();
            classInfo.characterSelectController = characters;
            classInfo.classNameText = RoomParts.Text(info, "ClassName");
            classInfo.classDescriptionText = RoomParts.Text(info, "ClassDescription");
            classInfo.classRelicNameText = RoomParts.Text(info, "ClassRelicName");
            classInfo.classRelicDescriptonText = RoomParts.Text(info, "ClassRelicDescription");
            classInfo.classRelicIcon = GameAssets.UiImage(info, "ClassRelicIcon");

            // The wheel turns under its group; the group's fade shows or hides the whole of it. The
            // toggle rests below the screen until a completed class brings it up.
            GameObject wheelGroup = RoomParts.Node(panel, "CruciballWheelGroup");
            // The wheel group is raised 1.5 units above the panel's centre. Its buttons and texts
            // are placed relative to this group.
            wheelGroup.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            wheelGroup.AddComponent<CanvasGroup>();
            GameObject wheel = RoomParts.Node(wheelGroup, "CruciballWheel");
            wheel.AddComponent<Image>().sprite = GameAssets.BlankSprite();
            CruciballLevelSelector selector = wheel.AddComponent<CruciballLevelSelector>();
            particleToggle.CruciballLevelSelector = selector;
            selector.cruciballManager = GameAssets.CruciballManager;
            selector.characterSelectController = characters;
            selector.cruciballParticleToggle = particleToggle;
            selector.cruciballDescriptionKeys = GameAssets.CruciballDescriptionKeys;
            // There is one completed-slice image per description key, so the array lengths match.
            // For example, three keys give Slice1, Slice2 and Slice3, with indices 0 to 2.
            selector.cruciballCompletedSlices = new Image[GameAssets.CruciballDescriptionKeys.Length];
            for (int i = 0; i < selector.cruciballCompletedSlices.Length; i++)
                selector.cruciballCompletedSlices[i] = GameAssets.UiImage(wheel, "Slice" + (i + 1));
            selector.currentLevelDescText = RoomParts.Text(wheelGroup, "CurrentLevelText");
            selector.lowerLevelButton = MenuButton(wheelGroup, "LowerLevelButton", "-", -1.5f, -1f);
            selector.lowerLevelButton.onClick.AddPersistentListener(selector, "LowerCruciballLevel");
            selector.raiseLevelButton = MenuButton(wheelGroup, "RaiseLevelButton", "+", 1.5f, -1f);
            selector.raiseLevelButton.onClick.AddPersistentListener(selector, "RaiseCruciballLevel");
            // Both level buttons start hidden, so nothing shows them at build time.
            selector.lowerLevelButton.gameObject.SetActive(false);
            selector.raiseLevelButton.gameObject.SetActive(false);
            selector.cruciballCompleteOverlay = GameAssets.UiImage(wheelGroup, "CompleteOverlay");
            GameObject number = RoomParts.Node(wheelGroup, "CruciballNumber");
            CruciballNumberDisplayManager display = number.AddComponent<CruciballNumberDisplayManager>();
            display.DigitOne = GameAssets.UiImage(number, "DigitOne").gameObject;
            display.DigitTwo = GameAssets.UiImage(number, "DigitTwo").gameObject;
            // Ten blank sprites, one for each decimal digit 0 to 9, are shared by the two digit
            // objects.
            display.NumberSprites = new Sprite[10];
            for (int i = 0; i < 10; i++) display.NumberSprites[i] = GameAssets.BlankSprite();
            selector.CruciballNumberDisplay = display;
            // The toggle hangs on the panel, not the wheel group, at y -8, well below the panel's
            // other buttons.
            selector.cruciballToggleButton = MenuButton(panel, "CruciballToggleButton", "Cruciball", 0f, -8f);
            selector.cruciballToggleButton.onClick.AddPersistentListener(selector, "ToggleCruciballActive");

            selector.customLoadoutButton = MenuButton(panel, "CustomLoadoutButton", "Custom loadout", 4f, -3f);
            selector.customLoadoutButton.onClick.AddPersistentListener(loadout, "MoveToLoadoutSelection");
            // The loadout is enabled by a second listener, "set_enabled" with true. It runs after
            // MoveToLoadoutSelection because the listeners were added in that order.
            selector.customLoadoutButton.onClick.AddPersistentListener(loadout, "set_enabled", true);
            // The warning text is created visible and then deactivated, so it stays hidden until
            // something turns it on.
            loadout.customLoadoutWarning = RoomParts.Text(panel, "CustomLoadoutWarning", "Custom loadout: achievements are off for this run.").gameObject;
            loadout.customLoadoutWarning.SetActive(false);

            // Start sets up the loadout for the new run, then starts it.
            Button start = MenuButton(panel, "StartRunButton", "Start", 0f, -3f);
            start.onClick.AddPersistentListener(loadout, "SetupDataForNewGame");
            start.onClick.AddPersistentListener(playButton, "ConfirmRunConfigAndStartGame");
            start.gameObject.AddComponent<EnsureButtonSelectable>();
            // SetSelectedButton on the panel points at Start, the same button that
            // EnsureButtonSelectable guards.
            panel.AddComponent<SetSelectedButton>()._objectToSet = start.gameObject;
            Button back = MenuButton(panel, "BackButton", "Back", -4f, -3f);
            back.onClick.AddPersistentListener(playButton, "ReturnFromCharacterSelect");
            // Back gets a MapButtonToInput with its default action. The editors below override
            // that action only on their Accept buttons.
            back.gameObject.AddComponent<MapButtonToInput>();

            loadout.characterSelectController = characters;
            loadout.characterSelectCanvasGroup = panel.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// The loadout screens: the base display of the starting orbs and relics with its buttons,
        /// and the orb and relic editors (a list of the chosen ones beside a catalog by pages).
        /// </summary>
        private static void LoadoutScreens(GameObject runConfig, LoadoutManager loadout, CharacterSelectController characters,
            CruciballParticleToggle particleToggle)
        {
            // The loadout screen starts inactive inside the already inactive run configuration
            // canvas.
            GameObject screen = RoomParts.Node(runConfig, "LoadoutPanel");
            screen.SetActive(false);
            loadout.loadoutBaseDisplayCanvasGroup = screen.AddComponent<CanvasGroup>();
            loadout.cam = Camera.main;
            loadout.loadoutImagePrefab = GameAssets.LoadoutIconPrefab("LoadoutIcon", false);
            loadout.ClassLoadouts = GameAssets.ClassLoadouts;
            loadout.CruciballParticleSystem = particleToggle;
            // These private fields are filled through the Set helper by name. A field that is
            // misspelled or renamed on LoadoutManager is only noticed when this runs.
            loadout.Set("_availableOrbs", GameAssets.AvailableOrbs);
            loadout.Set("_specialOrbs", GameAssets.SpecialOrbs);
            loadout.Set("_globalRelics", GameAssets.GlobalRelics);
            loadout.Set("_relicManager", GameAssets.RelicManager);
            loadout.Set("_deckManager", GameAssets.DeckManager);
            loadout.Set("_cruciballManager", GameAssets.CruciballManager);

            GameObject basePanel = RoomParts.Node(screen, "LoadoutBase");
            loadout.loadoutBasePanel = basePanel;
            loadout.orbImagesContainer = RoomParts.Node(basePanel, "OrbIcons").AddComponent<HorizontalLayoutGroup>();
            // The base display's carousels are built with navigableIcons false, while the editors'
            // carousels pass true.
            loadout.orbImagesCarousel = Carousel(basePanel, "OrbIconsCarousel", false);
            loadout.relicImagesContainer = RoomParts.Node(basePanel, "RelicIcons").AddComponent<HorizontalLayoutGroup>();
            loadout.relicImagesCarousel = Carousel(basePanel, "RelicIconsCarousel", false);
            Button editOrbs = MenuButton(basePanel, "EditOrbsButton", "Edit orbs", -2f, -2f);
            editOrbs.onClick.AddPersistentListener(loadout, "MoveToOrbEditor");
            loadout.editOrbsButton = editOrbs.gameObject;
            // When this screen opens, focus is meant to land on Edit orbs.
            screen.AddComponent<SetSelectedButton>()._objectToSet = editOrbs.gameObject;
            MenuButton(basePanel, "EditRelicsButton", "Edit relics", 2f, -2f).onClick.AddPersistentListener(loadout, "MoveToRelicEditor");
            MenuButton(basePanel, "DefaultLoadoutButton", "Default", -2f, -3f).onClick.AddPersistentListener(loadout, "DefaultLoadout");
            Button accept = MenuButton(basePanel, "AcceptLoadoutButton", "Accept", 0f, -3f);
            accept.onClick.AddPersistentListener(loadout, "ReturnFromLoadoutSelection");
            // Accept and Cancel each disable the loadout after their own call, which undoes the
            // enable added by the custom loadout button.
            accept.onClick.AddPersistentListener(loadout, "set_enabled", false);
            Button cancel = MenuButton(basePanel, "CancelLoadoutButton", "Cancel", 2f, -3f);
            cancel.onClick.AddPersistentListener(loadout, "Cancel");
            cancel.onClick.AddPersistentListener(loadout, "set_enabled", false);
            // Only Cancel on the base screen is mapped to an input; Accept, Default and the edit
            // buttons are reached by navigation or click.
            cancel.gameObject.AddComponent<MapButtonToInput>();

            GameObject orbEditor = RoomParts.Node(screen, "OrbEditor");
            orbEditor.SetActive(false);
            LoadoutEditorOrbs orbs = orbEditor.AddComponent<LoadoutEditorOrbs>();
            loadout.orbLoadoutEditorPanel = orbs;
            orbs.orbDeckContainer = RoomParts.Node(orbEditor, "OrbDeck");
            orbs.orbDeckContainer.AddComponent<SelectableObjectContainer>();
            // The deck list and the catalog each get their own navigable carousel. The catalog
            // carousel's object, not the container, carries the SelectableObjectContainer.
            orbs.startingOrbsCarousel = Carousel(orbEditor, "OrbDeckCarousel", true);
            orbs.orbCatalogContainer = RoomParts.Node(orbEditor, "OrbCatalog");
            orbs.orbCatalogCarousel = Carousel(orbEditor, "OrbCatalogCarousel", true);
            orbs.orbCatalogCarousel.gameObject.AddComponent<SelectableObjectContainer>();
            // Orbs use a row prefab for the chosen list and an icon prefab for the catalog. The
            // relic editor below uses only one icon prefab.
            orbs.orbDeckItemPrefab = GameAssets.OrbRowPrefab();
            orbs.orbCatalogIconPrefab = GameAssets.LoadoutIconPrefab("OrbCatalogIcon", true);
            // With "Orbs" this makes AcceptOrbsButton and CancelOrbsButton, and Accept calls
            // SaveOrbLoadout.
            EditorButtons(orbEditor, orbs, "SaveOrbLoadout", "Orbs");
            // The tabs switch between the deck container on the left and the catalog carousel's
            // object on the right.
            CatalogTabs(orbEditor, orbs.orbDeckContainer, orbs.orbCatalogCarousel.gameObject);

            GameObject relicEditor = RoomParts.Node(screen, "RelicEditor");
            relicEditor.SetActive(false);
            LoadoutEditorRelics relics = relicEditor.AddComponent<LoadoutEditorRelics>();
            loadout.relicLoadoutEditorPanel = relics;
            relics.relicDeckContainer = RoomParts.Node(relicEditor, "RelicDeck");
            relics.relicDeckContainer.AddComponent<SelectableObjectContainer>();
            relics.startingRelicsCarousel = Carousel(relicEditor, "RelicDeckCarousel", true);
            relics.relicCatalogContainer = RoomParts.Node(relicEditor, "RelicCatalog");
            relics.relicCatalogCarousel = Carousel(relicEditor, "RelicCatalogCarousel", true);
            relics.relicCatalogCarousel.gameObject.AddComponent<SelectableObjectContainer>();
            relics.relicIconPrefab = GameAssets.LoadoutIconPrefab("RelicIcon", true);
            EditorButtons(relicEditor, relics, "SaveRelicLoadout", "Relics");
            CatalogTabs(relicEditor, relics.relicDeckContainer, relics.relicCatalogCarousel.gameObject);
        }

        /// <summary>
        /// The method places Accept at x -1 and Cancel at x +1, both at y -4. The save method name
        /// must match a method on target, because it is bound as a string.
        /// </summary>
        private static void EditorButtons(GameObject editor, Component target, string saveMethod, string what)
        {
            Button accept = MenuButton(editor, "Accept" + what + "Button", "Accept", -1f, -4f);
            accept.onClick.AddPersistentListener(target, saveMethod);
            // The moves stay among the editor's icons, so the controller's start button (the pause
            // action, which the menu's options don't read) accepts.
            accept.gameObject.AddComponent<MapButtonToInput>().Set("_rewiredAction", "Pause");
            // Cancel calls a method named "Cancel" on the target, which is either
            // LoadoutEditorOrbs or LoadoutEditorRelics, and is mapped to the default input action.
            Button cancel = MenuButton(editor, "Cancel" + what + "Button", "Cancel", 1f, -4f);
            cancel.onClick.AddPersistentListener(target, "Cancel");
            cancel.gameObject.AddComponent<MapButtonToInput>();
        }

        /// <summary>The controller's tabs between an editor's list (left) and its catalog (right), with their prompts.</summary>
        private static void CatalogTabs(GameObject editor, GameObject left, GameObject right)
        {
            // The tab component lives on the editor itself. The prompt images are inactive-able
            // objects, not Image references.
            CatalogManageSelection tabs = editor.AddComponent<CatalogManageSelection>();
            tabs.leftPanel = left;
            tabs.rightPanel = right;
            tabs.leftPanelButtonImage = GameAssets.UiImage(editor, "TabLeftPrompt").gameObject;
            tabs.rightPanelButtonImage = GameAssets.UiImage(editor, "TabRightPrompt").gameObject;
        }

        /// <summary>A carousel: its page arrows, its page's category and the controller's paging prompts.</summary>
        private static ImageCarousel Carousel(GameObject parent, string name, bool navigable)
        {
            // The carousel's own object is also its selectable parent entity.
            GameObject go = RoomParts.Node(parent, name);
            ImageCarousel carousel = go.AddComponent<ImageCarousel>();
            carousel.navigableIcons = navigable;
            carousel.selectableParentEntity = go;
            // The arrows sit one unit above and below the carousel's origin, named from the
            // carousel. For example, "OrbDeckCarousel" yields OrbDeckCarouselUp and
            // OrbDeckCarouselDown.
            carousel.upArrow = MenuButton(go, name + "Up", "^", 0f, 1f);
            carousel.downArrow = MenuButton(go, name + "Down", "v", 0f, -1f);
            carousel.categoryText = RoomParts.Text(go, name + "Category");
            carousel.controllerButtonImageUp = GameAssets.UiImage(go, name + "UpPrompt");
            carousel.controllerButtonImageDown = GameAssets.UiImage(go, name + "DownPrompt");
            return carousel;
        }

        /// <summary>A button with its label, placed for the controller's navigation by position.</summary>
        private static Button MenuButton(GameObject parent, string name, string label, float x, float y)
        {
            // The local position is set on the node, so x and y are relative to the parent, not
            // the world.
            GameObject go = RoomParts.Node(parent, name);
            go.transform.localPosition = new Vector3(x, y, 0f);
            go.AddComponent<Image>().sprite = GameAssets.BlankSprite();
            Button button = go.AddComponent<Button>();
            // The label is a child Text node named after the button plus "Label", so labels stay
            // unique when button names are.
            RoomParts.Text(go, name + "Label", label);
            return button;
        }

        /// <summary>
        /// The boards behind the menus: two fields of pegs, the orbs that the unlocked characters
        /// drop onto them (one a character, staying that many) and the floor that takes a fallen orb.
        /// </summary>
        private static void OrbDrop()
        {
            // The drop object sits at y -4. The peg fields are at y -5, and the floor at y -9 lies
            // below both.
            GameObject go = new GameObject("MenuOrbDrop");
            go.transform.position = new Vector3(0f, -4f, 0f);
            MainMenuRandomOrbDrop drop = go.AddComponent<MainMenuRandomOrbDrop>();
            drop.availableOrbs = GameAssets.AvailableOrbs;
            // One shared PegText template is made once and passed to every peg of both fields.
            GameObject pegText = GameObject.CreateAsset("PegText");
            pegText.AddComponent<TextMeshPro>();
            // The two fields are mirrored at x -4 and x +4 and go into the private _pegFields
            // array by name.
            drop.Set("_pegFields", new[] { PegField("LeftPegField", -4f, pegText), PegField("RightPegField", 4f, pegText) });
            GameObject floor = new GameObject("MenuBoardFloor");
            floor.transform.position = new Vector3(0f, -9f, 0f);
            // The floor collider is 30 units wide and set as a trigger, so an orb passes into it
            // rather than bouncing. Destroyer sits on the same object.
            floor.AddComponent<BoxCollider2D>().size = new Vector2(30f, 1f);
            floor.GetComponent<BoxCollider2D>().isTrigger = true;
            floor.AddComponent<Destroyer>();
        }

        /// <summary>A field of six pegs in two staggered rows around x.</summary>
        private static RandomPegField PegField(string name, float x, GameObject pegText)
        {
            GameObject field = new GameObject(name);
            field.transform.position = new Vector3(x, -5f, 0f);
            for (int i = 0; i < 6; i++)
                GameAssets.MenuPeg(field, "Peg" + i, new Vector3(i % 3 * 1.2f - 1.2f + (i / 3) * 0.6f, -(i / 3) * 1.2f, 0f), pegText);
            // RandomPegField is added after its pegs exist as children of the field.
            return field.AddComponent<RandomPegField>();
        }

        /// <summary>The notice panel: a window with its message and OK button, hidden until a notice.</summary>
        private static void MenuModalPanel()
        {
            GameObject canvas = new GameObject("ModalCanvas");
            canvas.AddComponent<Canvas>();
            GameObject go = RoomParts.Node(canvas, "ModalPanel");
            // The panel's window, message and OK button are stored in private fields by name
            // through Set.
            ModalPanel modal = go.AddComponent<ModalPanel>();
            GameObject window = RoomParts.Node(go, "ModalWindow");
            modal.Set("_window", window);
            modal.Set("_messageText", RoomParts.Text(window, "ModalMessage"));
            Button ok = MenuButton(window, "ModalOkButton", "OK", 0f, -1f);
            modal.Set("_okButton", ok);
            // The controller's cancel closes the notice too.
            ok.gameObject.AddComponent<RewiredUIButtonTrigger>().buttonName = "UICancel";
        }
    }
}
