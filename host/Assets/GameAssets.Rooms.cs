// The rooms' assets: the map data of a treasure, a shop, a dialogue scenario and the two peg
// minigames (used when a room's scene is opened on its own, and by the map), the navigation board
// and its orb, the pegboard frame, the minigame's bouncer, the dialogue interactions asset, and the
// scenario's conversation in the dialogue database.
using System.Collections.Generic;
using Data;
using Data.Scenarios;
using Peglin.PegMinigame;
using Relics;
using Scenarios;
using UnityEngine;

namespace Host
{
    public static partial class GameAssets
    {
        /// <summary>The height of the slots at the bottom of a navigation board.</summary>
        public const float SlotY = -9f;

        public static PegLayout NavigationBoard { get; private set; }
        public static GameObject NavigationOrb { get; private set; }
        public static GameObject PegboardFrame { get; private set; }
        public static GameObject RoomBackground { get; private set; }
        public static MapDataTreasure Treasure { get; private set; }
        public static MapDataShop Shop { get; private set; }
        public static MapDataScenario Scenario { get; private set; }
        public static MapDataPegMinigameOrbs OrbMinigame { get; private set; }
        public static MapDataPegMinigameRelics RelicMinigame { get; private set; }
        public static DialogueScriptableObjectInteractions DialogueInteractions { get; private set; }

        /// <summary>
        /// Runs the room setup in an order the code depends on. RoomBackground and PegboardFrame
        /// are made before the first RoomData call because RoomData copies those two properties,
        /// and NavigationBoard is made before Scenario takes it. DeckManager, RelicManager,
        /// PlayerHealth and PlayerMaxHealth are read as they stand when this runs, so they must
        /// already hold their assets.
        /// </summary>
        static partial void CreateRoomAssets()
        {
            // One background object serves every room data asset made through RoomData, so a
            // change to it shows in all five rooms.
            RoomBackground = GameObject.CreateAsset("RoomBackground");
            RoomBackground.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            PegboardFrame = Frame();
            NavigationOrb = NavOrb();
            NavigationBoard = ScriptableObject.CreateInstance<PegLayout>();
            NavigationBoard.name = "NavigationBoard";
            // Three pegs: two side by side at y -3 and one below the middle at y -6. All of them
            // sit above SlotY (-9).
            NavigationBoard.PegLayoutPrefab = Pegs("NavigationPegs", new Vector2(-4f, -3f), new Vector2(4f, -3f), new Vector2(0f, -6f));
            // The top wall is centred at y 5.5 and is 1 tall, so its lower face is at y 5. The
            // ball starts 1 unit below that face, centred between the side walls.
            NavigationBoard.BallStartingPosition = new Vector2(0f, 4f);

            Treasure = RoomData<MapDataTreasure>("Treasure");
            // An empty array is assigned, so the treasure asset holds no doodads rather than an
            // unassigned field.
            Treasure.scenarioDoodads = new GameObject[0];
            Shop = RoomData<MapDataShop>("Shop");
            // The asset name and scenarioName are both "Wanderer", which is also the last part of
            // the title "Scenario/Wanderer" in WandererConversation.
            Scenario = RoomData<MapDataScenario>("Wanderer");
            Scenario.scenarioName = "Wanderer";
            Scenario.navigationPegLayout = NavigationBoard;
            Scenario.scenarioDoodads = new GameObject[0];

            // The bouncer is made once and given to both minigames. Its collider radius of 0.4 is
            // larger than a peg's 0.3.
            GameObject bouncer = GameObject.CreateAsset("Bouncer");
            bouncer.tag = "Bouncer";
            bouncer.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            bouncer.AddComponent<CircleCollider2D>().radius = 0.4f;
            bouncer.AddComponent<FadeInOut>();
            // Four pegs: an inner pair at y 0 and a wider pair at y -4. This single holder is
            // shared by both minigames, so editing it changes both boards.
            GameObject minigamePegs = Pegs("MinigamePegs", new Vector2(-2f, 0f), new Vector2(2f, 0f), new Vector2(-5f, -4f), new Vector2(5f, -4f));
            OrbMinigame = RoomData<MapDataPegMinigameOrbs>("OrbMinigame");
            // The orb minigame is given the deck manager. The relic minigame below is given the
            // relic manager and a COMMON rarity instead.
            OrbMinigame.deckManager = DeckManager;
            OrbMinigame.pegLayout = minigamePegs;
            OrbMinigame.bouncerPrefab = bouncer;
            RelicMinigame = RoomData<MapDataPegMinigameRelics>("RelicMinigame");
            RelicMinigame.relicManager = RelicManager;
            RelicMinigame.rarity = RelicRarity.COMMON;
            RelicMinigame.pegLayout = minigamePegs;
            RelicMinigame.bouncerPrefab = bouncer;

            // Created directly rather than through RoomData, so it has no background or pegboard
            // frame. It only receives the relic manager and the two health assets.
            DialogueInteractions = ScriptableObject.CreateInstance<DialogueScriptableObjectInteractions>();
            DialogueInteractions.name = "DialogueInteractions";
            DialogueInteractions.relicManager = RelicManager;
            DialogueInteractions.playerHealth = PlayerHealth;
            DialogueInteractions.playerMaxHealth = PlayerMaxHealth;
            // The conversation text names its handlers in "call" fields, for example HealPlayer
            // with arg "10". In entry 4 the dialogue waits for MenuClosed, then goes to entry 11
            // or entry 15, depending on whether chosenOrb is nil.
            PixelCrushers.DialogueSystem.DialogueManager.LoadDatabase(WandererConversation);

            // These "Menu/" terms are added in English only.
            Term("Menu/Skip Relic", "Skip Relic");
            Term("Menu/Add", "Add");
            Term("Menu/Remove", "Remove");
            Term("Menu/Upgrade", "Upgrade");
            Term("Menu/Duplicate", "Duplicate");
        }

        /// <summary>
        /// Gives a room asset its name and the shared background and frame. MapDataOf in the run
        /// assets sets only the name, which is why battles get neither of these.
        /// </summary>
        private static T RoomData<T>(string name) where T : Worldmap.MapData
        {
            T data = ScriptableObject.CreateInstance<T>();
            data.name = name;
            data.background = RoomBackground;
            data.pegboardFrame = PegboardFrame;
            return data;
        }

        /// <summary>The board's walls (left, right, top), which the ball bounces off.</summary>
        private static GameObject Frame()
        {
            // Each side wall is 1 wide at x ±8.5, so its inner face is at x ±8. Each is 16 tall
            // centred at y -3, so it spans y -11 to 5. The top wall spans y 5 to 6 and x -9 to 9,
            // so it closes the gap over both side walls. The side walls also reach below SlotY
            // (-9).
            GameObject frame = GameObject.CreateAsset("PegboardFrame");
            Wall(frame, "LeftWall", new Vector2(-8.5f, -3f), new Vector2(1f, 16f));
            Wall(frame, "RightWall", new Vector2(8.5f, -3f), new Vector2(1f, 16f));
            Wall(frame, "TopWall", new Vector2(0f, 5.5f), new Vector2(18f, 1f));
            return frame;
        }

        private static void Wall(GameObject frame, string name, Vector2 position, Vector2 size)
        {
            // Each wall is created as a child of the frame, so it travels with the frame asset.
            GameObject wall = frame.CreateChild(name);
            // Every wall gets the "Wall" tag; only the box size and position differ between them.
            wall.tag = "Wall";
            wall.transform.position = position;
            wall.AddComponent<BoxCollider2D>().size = size;
        }

        /// <summary>A board's pegs: fixed round pegs that the ball bounces off.</summary>
        private static GameObject Pegs(string name, params Vector2[] positions)
        {
            GameObject holder = GameObject.CreateAsset(name);
            // Pegs are named "Peg0", "Peg1" and so on, in the order their positions are passed.
            // With no positions, the holder is returned with no children.
            for (int i = 0; i < positions.Length; i++)
            {
                GameObject peg = holder.CreateChild("Peg" + i);
                peg.transform.position = positions[i];
                peg.AddComponent<SpriteRenderer>().sprite = BlankSprite();
                // Every peg has the same 0.3 radius; only its position varies.
                peg.AddComponent<CircleCollider2D>().radius = 0.3f;
            }
            return holder;
        }

        /// <summary>The orb shot on a navigation board or a minigame: a ball with no attack.</summary>
        private static GameObject NavOrb()
        {
            // The next step assumes OrbBody has added a CircleCollider2D. Without one,
            // GetComponent returns null and setting sharedMaterial throws.
            GameObject orb = GameObject.CreateAsset("NavigationOrb");
            OrbBody(orb);
            // A new material with bounciness 0.5 is created on each call, so this orb does not
            // share a material object with any other collider.
            orb.GetComponent<CircleCollider2D>().sharedMaterial = new PhysicsMaterial2D { name = "Ball", bounciness = 0.5f };
            return orb;
        }

        /// <summary>
        /// The scenario's conversation. Each response calls a handler of the scenario, the dialogue
        /// interactions asset or the deck view; the orb choices wait until the deck view closes.
        /// A line the player reads before going on is followed by a response, as the dialogue
        /// panel's continue button; "Leave" calls ConversationEnded, as the scene's
        /// conversation-end event does.
        /// </summary>
        private const string WandererConversation = @"{""conversations"":[{""title"":""Scenario/Wanderer"",""entries"":[
{""id"":0,""actor"":""Wanderer"",""text"":""A hooded wanderer sits by a fire. You have [var=currentHealth]/[var=maxHealth] HP. 'Rest, trade or fight, traveller?'"",""call"":""PopulateDialogueHealthVars"",""links"":[1,2,3,4,5,6,7]},
{""id"":1,""actor"":""Player"",""text"":""Rest by the fire (heal 10)"",""call"":""HealPlayer"",""arg"":""10"",""links"":[20]},
{""id"":2,""actor"":""Player"",""text"":""Drink the bitter brew (+5 max HP)"",""call"":""IncreaseMaxHealth"",""arg"":""5"",""links"":[20]},
{""id"":3,""actor"":""Player"",""text"":""Walk the hot coals for a gift (lose 10 HP, a relic)"",""call"":""DamagePlayer"",""arg"":""10"",""links"":[10]},
{""id"":4,""actor"":""Player"",""text"":""Give up an orb"",""call"":""ChooseOrbForRemoval"",""waitFor"":""MenuClosed"",""links"":[11,15]},
{""id"":5,""actor"":""Player"",""text"":""Ask for an orb to be sharpened"",""call"":""ChooseOrbForUpgrade"",""waitFor"":""MenuClosed"",""links"":[12,15]},
{""id"":6,""actor"":""Player"",""text"":""Ask for an orb to be copied"",""call"":""ChooseOrbForDuplication"",""waitFor"":""MenuClosed"",""links"":[13,15]},
{""id"":7,""actor"":""Player"",""text"":""Draw your weapon"",""links"":[14]},
{""id"":10,""actor"":""Wanderer"",""text"":""'Brave feet. Take this, and safe travels.'"",""call"":""OfferCommonRelic"",""links"":[21]},
{""id"":11,""actor"":""Wanderer"",""text"":""'[var=chosenOrb] will serve me well. Safe travels.'"",""condition"":""chosenOrb ~= nil"",""call"":""OrbAccepted"",""links"":[21]},
{""id"":12,""actor"":""Wanderer"",""text"":""'There: [var=upgradedOrb]. Safe travels.'"",""condition"":""chosenOrb ~= nil"",""links"":[21]},
{""id"":13,""actor"":""Wanderer"",""text"":""'Now you have two of [var=chosenOrb]. Safe travels.'"",""condition"":""chosenOrb ~= nil"",""links"":[21]},
{""id"":14,""actor"":""Wanderer"",""text"":""'So be it!'"",""links"":[22]},
{""id"":15,""actor"":""Wanderer"",""text"":""'Keep your orbs, then. Safe travels.'"",""condition"":""chosenOrb == nil"",""links"":[21]},
{""id"":20,""actor"":""Wanderer"",""text"":""'Feeling better? Safe travels.'"",""links"":[21]},
{""id"":21,""actor"":""Player"",""text"":""Leave"",""call"":""ConversationEnded""},
{""id"":22,""actor"":""Player"",""text"":""Fight"",""call"":""LoadRandomBattle""}]}]}";
    }
}
