// The game's shared assets, made anew at each boot as the engine would load them: the
// ScriptableObjects that the scenes share, the relics, the classes and their loadouts, the orb
// prefabs (registered under Resources), the localisation terms and the dialogue data.
using System.Collections.Generic;
using System.Text;
using Battle.Attacks;
using Cruciball;
using Data.Deck;
using Peglin.ClassSystem;
using PeglinUI.LoadoutManager;
using Relics;
using UnityEngine;

namespace Host
{
    public static partial class GameAssets
    {
        /// <summary>The player's health and max health (100 at the start of a run).</summary>
        public static FloatVariable PlayerHealth { get; private set; }
        public static FloatVariable PlayerMaxHealth { get; private set; }
        /// <summary>How the run scene and the map start; a new run goes to the forest map.</summary>
        public static LoadMapData LoadMapData { get; private set; }
        /// <summary>
        /// The deck manager and the relic manager hold each other. Create gives the deck manager
        /// AvailableOrbs as its orb pool and StartingDeck as its debug deck.
        /// </summary>
        public static DeckManager DeckManager { get; private set; }
        /// <summary>
        /// Create fills its private fields by name: the global relic set, the deck manager and both
        /// health variables.
        /// </summary>
        public static RelicManager RelicManager { get; private set; }
        /// <summary>
        /// Its stone prefab and its first dud prefab are the PachinkoBall components of the Stone
        /// and Dud orbs.
        /// </summary>
        public static CruciballManager CruciballManager { get; private set; }
        /// <summary>Every relic (the global set), and the same as a list.</summary>
        public static RelicSet GlobalRelics { get; private set; }
        /// <summary>
        /// Reads through GlobalRelics, so it can only be used after Create has made the relic set.
        /// </summary>
        public static List<Relic> Relics => GlobalRelics.relics;
        /// <summary>The four classes' loadouts, as the loadout manager lists them.</summary>
        public static ClassLoadoutPairs[] ClassLoadouts { get; private set; }
        /// <summary>The orbs that can be offered (the deck manager's pool), and the special ones.</summary>
        public static OrbPool AvailableOrbs { get; private set; }
        /// <summary>
        /// Holds only the Dud orb, and Create does not hand it to the deck manager.
        /// </summary>
        public static OrbPool SpecialOrbs { get; private set; }
        /// <summary>The deck of a run started without the new-game setup (GameInit's initial deck, the debug deck).</summary>
        public static DeckData StartingDeck { get; private set; }

        /// <summary>
        /// Orb prefabs keyed by their prefab name, such as "Dagger-Lvl2". BallOrb fills it and Orb
        /// reads it, so every lookup by name has to come after CreateOrbs.
        /// </summary>
        private static Dictionary<string, GameObject> _orbs;
        /// <summary>
        /// Key and English pairs that Term gathers from every step of Create. Csv turns them into
        /// one table that is loaded at the end of Create, so a term added after that load is not
        /// part of it.
        /// </summary>
        private static List<string[]> _terms;

        /// <summary>
        /// Builds everything in dependency order. Orbs come first, because the cruciball manager,
        /// pools, deck and loadouts look them up by name. Relics come before the loadouts that find
        /// their starting relic by effect. Both managers exist before the class pools are
        /// populated, and the term table is loaded last.
        /// </summary>
        public static void Create()
        {
            // Both registries are made anew, so a second Create starts without the orbs and terms
            // of the previous boot.
            _orbs = new Dictionary<string, GameObject>();
            _terms = new List<string[]>();
            // Term only queues the row, so it can be added before any orb exists; the orb's level
            // fills the placeholder when the text is shown.
            Term("Orbs/level_short", "Lvl {[ORB_LEVEL]}");

            // Both variables start at 100.
            PlayerHealth = Variable("PlayerHealth", 100f);
            PlayerMaxHealth = Variable("PlayerMaxHealth", 100f);

            LoadMapData = ScriptableObject.CreateInstance<LoadMapData>();
            LoadMapData.name = "LoadMapData";
            // The new-game scene and the scene to load are both the forest map, so a fresh boot
            // and a new run open the same scene.
            LoadMapData.NewGameScene = HostScenes.ForestMap;
            LoadMapData.SceneToLoad = HostScenes.ForestMap;

            // CreateOrbs also sets AvailableOrbs and StartingDeck, which the deck manager takes
            // further down.
            CreateOrbs();
            // Relics must exist before CreateClassLoadouts, which finds each class's starting
            // relic among them by its effect.
            CreateRelics();

            CruciballManager = ScriptableObject.CreateInstance<CruciballManager>();
            CruciballManager.name = "CruciballManager";
            // Orb returns null for an unknown name, so these two calls depend on CreateOrbs having
            // made the Stone and Dud orbs.
            CruciballManager.stonePrefab = Orb("Stone").GetComponent<PachinkoBall>();
            CruciballManager.dudOrb1Prefab = Orb("Dud").GetComponent<PachinkoBall>();

            DeckManager = ScriptableObject.CreateInstance<DeckManager>();
            DeckManager.name = "DeckManager";
            RelicManager = ScriptableObject.CreateInstance<RelicManager>();
            RelicManager.name = "RelicManager";
            // Both managers are made first and linked afterwards, because each refers to the
            // other. Set writes their private fields by name.
            DeckManager.Set("_relicManager", RelicManager);
            // The two container prefabs are bare assets that carry only their container component.
            DeckManager.completeDeckOrbContainerPrefab = GameObject.CreateAsset("CompleteDeckOrbContainer").AddComponent<CompleteDeckOrbContainer>();
            DeckManager.battleDeckOrbContainerPrefab = GameObject.CreateAsset("BattleDeckOrbContainer").AddComponent<BattleDeckOrbContainer>();
            // This is the same pool object as AvailableOrbs, so the deck manager offers Dagger,
            // Bramball and Mender.
            DeckManager.OrbPool = AvailableOrbs;
            DeckManager.Set("_debugDeck", StartingDeck);
            RelicManager.Set("_globalRelics", GlobalRelics);
            RelicManager.Set("_deckManager", DeckManager);
            RelicManager.Set("_playerHealth", PlayerHealth);
            RelicManager.Set("_maxPlayerHealth", PlayerMaxHealth);

            // Needs the orbs and the relics made above, since each loadout looks both up.
            CreateClassLoadouts();

            // The class pools as the character select leaves them for the first class, so that a
            // scene booted on its own can offer orbs and relics.
            StaticGameData.classLoadouts = ClassLoadouts;
            // Fills the relic pools and the orb pools for the first class, using the loadouts just
            // stored in StaticGameData.
            RelicManager.PopulateRelicPools(Class.Peglin);
            DeckManager.SetupClassOrbPools(Class.Peglin);

            // Each area's own assets (its partial file), then the terms that all of them added.
            CreateRunAssets();
            // Runs after CreateRunAssets, which creates the battles with empty wave groups, spawns
            // and doodads for this step to fill.
            CreateBattleAssets();
            CreateRoomAssets();
            CreateMenuAssets();
            CreateOrbCatalog();
            CreateEnemyCatalog();
            CreateBoardCatalog();
            // Loaded only after every partial step has added its terms.
            I2.Loc.LocalizationManager.LoadCsv(Csv());
        }

        /// <summary>
        /// A partial method with no implementing part is removed together with its calls, so Create
        /// still runs when an area has no part.
        /// </summary>
        static partial void CreateRunAssets();
        static partial void CreateBattleAssets();
        static partial void CreateRoomAssets();
        static partial void CreateMenuAssets();
        static partial void CreateOrbCatalog();
        static partial void CreateEnemyCatalog();
        static partial void CreateBoardCatalog();

        /// <summary>The orb prefab of that name (as saved and loaded from "Prefabs/Orbs/"), or null.</summary>
        public static GameObject Orb(string name) => _orbs.TryGetValue(name, out GameObject orb) ? orb : null;

        /// <summary>The relic with that effect, or null.</summary>
        public static Relic Relic(RelicEffect effect) => Relics.Find(r => r.effect == effect);

        /// <summary>
        /// Finds the class's pair in ClassLoadouts; only the four classes made in
        /// CreateClassLoadouts have a pair.
        /// </summary>
        public static ClassLoadoutData Loadout(Class cl) => System.Array.Find(ClassLoadouts, p => p.Class == cl).Loadout;

        /// <summary>A blank placeholder sprite.</summary>
        public static Sprite BlankSprite() => Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));

        /// <summary>Adds a localisation term (English); the terms are loaded at the end of Create.</summary>
        public static void Term(string key, string english) => _terms.Add(new[] { key, english });

        /// <summary>
        /// Wraps a float in a named asset that Create uses for player health.
        /// </summary>
        private static FloatVariable Variable(string name, float initial)
        {
            FloatVariable variable = ScriptableObject.CreateInstance<FloatVariable>();
            variable.name = name;
            // The private initial value is written by name first, and only then is Reset called
            // with it in place.
            variable.Set("_initialValue", initial);
            variable.Reset();
            return variable;
        }

        #region Orbs

        /// <summary>
        /// Dagger-Lvl2 is made before Dagger because Dagger's NextLevelPrefab points at it. Every
        /// orb registers itself in _orbs and under Resources and adds its name and description
        /// terms.
        /// </summary>
        private static void CreateOrbs()
        {
            // Stone has NOT_PRESENT rarity and is in no pool. It reaches play through the starting
            // deck, the class loadouts and the cruciball manager.
            ProjectileOrb("Stone", "stone", "Stone", "Deals 2 damage a peg, 3 a crit peg.", 1, 2f, 3f, PachinkoBall.OrbRarity.NOT_PRESENT);
            // Uses locName "dagger" at level 2. Its description term is Orbs/dagger_desc2, and the
            // name term Orbs/dagger_name is queued a second time with the same text.
            GameObject dagger2 = ProjectileOrb("Dagger-Lvl2", "dagger", "Dagger", "Deals 4 damage a peg, 7 a crit peg.", 2, 4f, 7f, PachinkoBall.OrbRarity.COMMON);
            ProjectileOrb("Dagger", "dagger", "Dagger", "Deals 3 damage a peg, 5 a crit peg.", 1, 3f, 5f, PachinkoBall.OrbRarity.COMMON)
                .GetComponent<Attack>().NextLevelPrefab = dagger2;
            // Bramball uses AoeAttack rather than a projectile, so it gets spell prefabs for its
            // normal and critical hits instead of shots.
            GameObject bramball = BallOrb<AoeAttack>("Bramball", "bramball", "Bramball", "Hits the target and the enemy beside it.", 1, 2f, 4f, PachinkoBall.OrbRarity.UNCOMMON);
            bramball.GetComponent<AoeAttack>().Set("_thunderPrefab", SpellPrefab("BramballSpell"));
            bramball.GetComponent<AoeAttack>().Set("_criticalThunderPrefab", SpellPrefab("BramballCritSpell"));
            // Mender uses HealAction and gets neither shot nor spell prefabs; its damage values
            // are passed to it as 1 and 2.
            BallOrb<HealAction>("Mender", "mender", "Mender", "Heals 1 a peg, 2 a crit peg.", 1, 1f, 2f, PachinkoBall.OrbRarity.RARE);
            // Zero damage and SPECIAL rarity; only SpecialOrbs holds it, and the cruciball manager
            // and the shared tutorial fetch it by name.
            ProjectileOrb("Dud", "dud", "Cursed Orb", "Deals no damage.", 1, 0f, 0f, PachinkoBall.OrbRarity.SPECIAL);

            // Pool looks each name up in _orbs, so the pools are built only once every orb above
            // exists.
            AvailableOrbs = Pool("AvailableOrbs", "Dagger", "Bramball", "Mender");
            SpecialOrbs = Pool("SpecialOrbs", "Dud");
            StartingDeck = ScriptableObject.CreateInstance<DeckData>();
            StartingDeck.name = "StartingDeck";
            // Three Stones and a Dagger, the same list that the first class's loadout gets.
            StartingDeck.Balls = new List<GameObject> { Orb("Stone"), Orb("Stone"), Orb("Stone"), Orb("Dagger") };
        }

        /// <summary>
        /// Adds shot prefabs named after the orb: "Dagger" gets DaggerShot and DaggerCritShot.
        /// </summary>
        private static GameObject ProjectileOrb(string name, string locName, string english, string description, int level,
            float damage, float crit, PachinkoBall.OrbRarity rarity)
        {
            GameObject orb = BallOrb<ProjectileAttack>(name, locName, english, description, level, damage, crit, rarity);
            orb.GetComponent<ProjectileAttack>().Set("_shotPrefab", ShotPrefab(name + "Shot"));
            orb.GetComponent<ProjectileAttack>().Set("_criticalShotPrefab", ShotPrefab(name + "CritShot"));
            return orb;
        }

        /// <summary>The ball that every orb prefab is: its collider, body, sprite, aim line and trajectory.</summary>
        private static PachinkoBall OrbBody(GameObject orb)
        {
            orb.AddComponent<CircleCollider2D>().radius = 0.2f;
            orb.AddComponent<Rigidbody2D>();
            // The sprite sits on a child object, and PachinkoBall is given that renderer through
            // its private field.
            SpriteRenderer sprite = orb.CreateChild("Sprite").AddComponent<SpriteRenderer>();
            sprite.sprite = BlankSprite();
            orb.CreateChild("AimLine").AddComponent<LineRenderer>();
            // The aim guide is off until the battle arms the ball, so the deck's waiting copies draw none.
            orb.AddComponent<TrajectorySimulation>().enabled = false;
            PachinkoBall ball = orb.AddComponent<PachinkoBall>();
            ball.Set("_renderer", sprite);
            return ball;
        }

        /// <summary>
        /// An orb prefab: its attack (damage a peg and a crit peg), its ball (collider, body, sprite,
        /// aim guide) and its rarity; registered under Resources as the save loads it.
        /// </summary>
        private static GameObject BallOrb<T>(string name, string locName, string english, string description, int level,
            float damage, float crit, PachinkoBall.OrbRarity rarity) where T : Attack
        {
            // For Dagger at level 1, locDescStrings becomes {"dagger_desc1"}, and the terms
            // Orbs/dagger_name and Orbs/dagger_desc1 are queued.
            GameObject orb = GameObject.CreateAsset(name);
            T attack = orb.AddComponent<T>();
            attack.locNameString = locName;
            attack.locDescStrings = new[] { locName + "_desc" + level };
            attack.Level = level;
            attack.DamagePerPeg = damage;
            attack.CritDamagePerPeg = crit;
            // The attack component is added before OrbBody adds PachinkoBall, and the rarity is
            // set on the ball it returns.
            OrbBody(orb).orbRarity = rarity;
            // The indexer overwrites, so a repeated name replaces the earlier prefab in _orbs.
            _orbs[name] = orb;
            // Registered at the path "Prefabs/Orbs/" + name, from which a saved deck loads the
            // orb.
            Resources.Register("Prefabs/Orbs/" + name, orb);
            Term("Orbs/" + locName + "_name", english);
            Term("Orbs/" + locName + "_desc" + level, description);
            return orb;
        }

        private static GameObject ShotPrefab(string name)
        {
            GameObject shot = GameObject.CreateAsset(name);
            shot.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            // A trigger collider on a kinematic body, so the shot reports overlaps but is not
            // moved by collisions.
            shot.AddComponent<CircleCollider2D>().isTrigger = true;
            shot.AddComponent<Rigidbody2D>().isKinematic = true;
            shot.AddComponent<ShotBehavior>();
            return shot;
        }

        private static GameObject SpellPrefab(string name)
        {
            GameObject spell = GameObject.CreateAsset(name);
            spell.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            // Unlike shots, spell prefabs get no collider and no body.
            spell.AddComponent<SpellBehavior>();
            return spell;
        }

        private static OrbPool Pool(string name, params string[] orbs)
        {
            OrbPool pool = ScriptableObject.CreateInstance<OrbPool>();
            pool.name = name;
            // ConvertAll keeps the order of the names. Orb gives null for an unknown name, and
            // that null stays in the array.
            pool.AvailableOrbs = System.Array.ConvertAll(orbs, Orb);
            return pool;
        }

        #endregion

        #region Relics

        private static void CreateRelics()
        {
            // One global set holds every relic, and each NewRelic call queues that relic's name
            // and description terms.
            GlobalRelics = RelicSetOf("GlobalRelics",
                NewRelic("crit_up", RelicEffect.ADDITIONAL_CRIT1, RelicRarity.COMMON, "Sharp Eye", "Adds a crit peg to the board."),
                NewRelic("refresh_up", RelicEffect.ADDITIONAL_REFRESH1, RelicRarity.COMMON, "Fresh Start", "Adds a refresh peg to the board."),
                NewRelic("max_hp_small", RelicEffect.MAX_HEALTH_SMALL, RelicRarity.COMMON, "Hearty Snack", "Gain 10 max HP."),
                NewRelic("battle_gold", RelicEffect.ADDITIONAL_BATTLE_GOLD, RelicRarity.COMMON, "Coin Purse", "Battles give more gold."),
                NewRelic("bomb_damage", RelicEffect.ADDITIONAL_BOMB_DAMAGE, RelicRarity.COMMON, "Powder Keg", "Bombs deal more damage."),
                NewRelic("max_hp_medium", RelicEffect.MAX_HEALTH_MEDIUM, RelicRarity.RARE, "Hearty Meal", "Gain 20 max HP."),
                NewRelic("extra_discard", RelicEffect.ADDITIONAL_DISCARD, RelicRarity.RARE, "Spare Pocket", "One more discard each turn."),
                NewRelic("echo", RelicEffect.ALL_ATTACKS_ECHO, RelicRarity.RARE, "Echo Chamber", "Attacks echo for half their damage."),
                NewRelic("random_status", RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT, RelicRarity.RARE, "Hex Pouch", "Each enemy hit gets a random status effect."),
                NewRelic("matryoshka", RelicEffect.MATRYOSHKA, RelicRarity.BOSS, "Nesting Doll", "Every orb splits in two."),
                NewRelic("skull_wand", RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG, RelicRarity.BOSS, "Skull Wand", "Double peg damage; each peg hurts you."),
                NewRelic("last_stand", RelicEffect.PREVENT_LETHAL_DAMAGE, RelicRarity.BOSS, "Last Stand", "Once a run, survive a lethal hit."),
                NewRelic("peg_heal", RelicEffect.HEAL_ON_PEG_HITS, RelicRarity.NONE, "Mending Moss", "Pegs hit heal you a little."),
                // The classes' starting relics: never offered.
                NewRelic("reload_strength", RelicEffect.STR_ON_RELOAD, RelicRarity.UNAVAILABLE, "Whetstone", "Gain strength on each reload."),
                NewRelic("reload_ballwark", RelicEffect.BAL_ON_RELOAD, RelicRarity.UNAVAILABLE, "Balance Scales", "Gain balance on each reload."),
                NewRelic("blinding_attacks", RelicEffect.ATTACKS_DEAL_BLIND, RelicRarity.UNAVAILABLE, "Smoke Bomb", "Attacks blind enemies."),
                NewRelic("wall_bounces", RelicEffect.WALL_BOUNCES_COUNT, RelicRarity.UNAVAILABLE, "Spring Coil", "Wall bounces count as peg hits."));
        }

        private static Relic NewRelic(string locKey, RelicEffect effect, RelicRarity rarity, string english, string description)
        {
            Relic relic = ScriptableObject.CreateInstance<Relic>();
            // The asset takes the English name, for example "Sharp Eye".
            relic.name = english;
            relic.locKey = locKey;
            relic.englishDisplayName = english;
            relic.englishDescription = description;
            relic.effect = effect;
            relic.globalRarity = rarity;
            relic.sprite = BlankSprite();
            // The terms are queued last, after locKey and the texts are set, because they are
            // keyed by the relic's nameKey and descKey.
            Term(relic.nameKey, english);
            Term(relic.descKey, description);
            return relic;
        }

        private static RelicSet RelicSetOf(string name, params Relic[] relics)
        {
            RelicSet set = ScriptableObject.CreateInstance<RelicSet>();
            set.name = name;
            // Copies the params array into a new list. When no relics are given, as for every
            // class override set, the set is empty.
            set.Set("_relics", new List<Relic>(relics));
            return set;
        }

        #endregion

        #region Classes

        private static void CreateClassLoadouts()
        {
            // Each pair names four starting orbs and one starting relic, which is found by its
            // effect in GlobalRelics.
            ClassLoadouts = new[]
            {
                Pair(Class.Peglin, RelicEffect.STR_ON_RELOAD, "Stone", "Stone", "Stone", "Dagger"),
                Pair(Class.Balladin, RelicEffect.BAL_ON_RELOAD, "Stone", "Stone", "Mender", "Dagger"),
                Pair(Class.Roundrel, RelicEffect.ATTACKS_DEAL_BLIND, "Dagger", "Dagger", "Stone", "Stone"),
                Pair(Class.Spinventor, RelicEffect.WALL_BOUNCES_COUNT, "Stone", "Stone", "Bramball", "Dagger"),
            };
        }

        /// <summary>
        /// The five relic override sets are empty for every class, and the four orb pools hold the
        /// same orbs for each; only the starting orbs and the starting relic differ. Every asset is
        /// named after the class, as in cl + " CommonOrbs".
        /// </summary>
        private static ClassLoadoutPairs Pair(Class cl, RelicEffect startingRelic, params string[] startingOrbs)
        {
            ClassLoadoutData data = ScriptableObject.CreateInstance<ClassLoadoutData>();
            data.name = cl + " Loadout";
            data.Class = cl;
            data.StartingOrbs = new List<GameObject>(System.Array.ConvertAll(startingOrbs, Orb));
            // Relic returns null for an effect that is not in GlobalRelics, and that null would be
            // kept in the list.
            data.StartingRelics = new List<Relic> { Relic(startingRelic) };
            data.CommonRelicOverrides = RelicSetOf(cl + " Common");
            data.RareRelicOverrides = RelicSetOf(cl + " Rare");
            data.BossRelicOverrides = RelicSetOf(cl + " Boss");
            data.RareScenarioRelicOverrides = RelicSetOf(cl + " RareScenario");
            data.UnavailableRelicOverrides = RelicSetOf(cl + " Unavailable");
            data.CommonOrbPool = Pool(cl + " CommonOrbs", "Dagger");
            data.UncommonOrbPool = Pool(cl + " UncommonOrbs", "Bramball");
            data.RareOrbPool = Pool(cl + " RareOrbs", "Mender");
            data.ScenarioOrbPool = Pool(cl + " ScenarioOrbs", "Dagger", "Bramball");
            return new ClassLoadoutPairs { Class = cl, Loadout = data };
        }

        #endregion

        /// <summary>The terms as CSV: a key column and an English column, quoted where needed.</summary>
        private static string Csv()
        {
            // Only a key column and an English column. Each value is quoted with its inner quotes
            // doubled, so Say "Hi" is written as "Say ""Hi""". Keys are written unquoted, so a key
            // holding a comma or a quote would break the row.
            var sb = new StringBuilder("Key,English [en]\n");
            foreach (string[] row in _terms)
                sb.Append(row[0]).Append(",\"").Append(row[1].Replace("\"", "\"\"")).Append("\"\n");
            return sb.ToString();
        }
    }
}
