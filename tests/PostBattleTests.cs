using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battle;
using Battle.Attacks;
using Cruciball;
using Currency;
using Data.Deck;
using Host;
using I2.Loc;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using Relics;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The post-battle shop as the battle scene holds it (the host's canvas builder), opened for a
    /// player at 50 of 100 health with 500 gold and a deck of one upgradeable stone; a dagger is the
    /// orb on offer.
    /// </summary>
    public class PostBattleTests : HostTest
    {
        private DeckManager _deck;
        private FloatVariable _health;
        private GameObject _dagger;

        [Fact]
        public void ClickingAnOrbOfTheUpgradeGridRaisesItsOrb()
        {
            OpenPostBattle(false);
            Click("UpgradeButton");
            UpgradeOption option = GameHost.FindAny("InventoryGrid").GetComponentInChildren<UpgradeOption>();
            GameObject stone = DeckManager.completeDeck[0];
            Assert.Same(stone, option.SpecifiedOrb);
            Assert.Same(stone.GetComponent<PachinkoBall>().sprite, option.transform.Find("OrbImage").GetComponent<Image>().sprite);

            var raised = new List<(UpgradeOption.UpgradeType type, GameObject button, GameObject orb)>();
            UpgradeOption.UpgradeOptionClicked record = (type, button, orb) => raised.Add((type, button, orb));
            UpgradeOption.OnUpgradeOptionClicked += record;
            try
            {
                Click(option.gameObject);
            }
            finally
            {
                UpgradeOption.OnUpgradeOptionClicked -= record;
            }

            Assert.Equal(new[] { (UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE, option.gameObject, stone) }, raised);
            // The canvas shows that orb's upgrade: its damage per peg now and after.
            Assert.True(GameHost.FindAny("UpgradeConfirmationPanel").activeSelf);
            Assert.Equal("Stone (Level 2)", GameHost.FindAny("DetailsName").GetComponent<TMP_Text>().text);
            Assert.Equal("5 > 7", GameHost.FindAny("DetailsDamageText").GetComponent<TMP_Text>().text);
        }

        [Theory]
        [InlineData(false, 25, 35, 30)]
        [InlineData(true, 50, 70, 60)]
        public void PricesRiseAfterEachBuyTheHealSellsOnceAndTheRelicDoublesThem(bool doublePrices, int price, int nextUpgradePrice, int nextAddPrice)
        {
            OpenPostBattle(doublePrices);
            int gold = CurrencyManager.Instance.GoldAmount;
            List<UpgradeOption> suggestions = GameHost.FindAny("SuggestionOrbs").GetComponentsInChildren<UpgradeOption>().ToList();
            Assert.Equal(price, Price("HealButton"));
            Assert.Equal(price, Price("UpgradeButton"));
            Assert.All(suggestions, s => Assert.Equal(price, Price(s.gameObject)));

            // The heal: 20% of max health, bought once.
            Click("HealButton");
            Assert.Equal(70f, _health.Value);
            Click("HealButton");
            Assert.Equal(gold - price, CurrencyManager.Instance.GoldAmount);

            // An upgrade, picked from the deck grid and confirmed.
            Click("UpgradeButton");
            Click(GameHost.FindAny("InventoryGrid").GetComponentInChildren<UpgradeOption>().gameObject);
            Assert.Equal(price, Price("ConfirmButton"));
            Click("ConfirmButton");
            Assert.Equal(gold - 2 * price, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(nextUpgradePrice, Price("UpgradeButton"));

            // A suggested orb, inspected and added; it cannot be added twice.
            UpgradeOption added = suggestions[0];
            Click(added.gameObject);
            Assert.Equal(price, Price("ConfirmButton"));
            Click("ConfirmButton");
            Assert.Equal(gold - 3 * price, CurrencyManager.Instance.GoldAmount);
            Assert.Contains(DeckManager.completeDeck, orb => orb.name.StartsWith("Dagger"));
            Assert.All(suggestions, s => Assert.Equal(nextAddPrice, Price(s.gameObject)));
            Assert.False(added.GetComponent<Button>().interactable);
        }

        private void OpenPostBattle(bool doublePrices)
        {
            Host.Boot();
            // The terms of what this test builds, as the host's assets provide them.
            LocalizationManager.LoadCsv("Key,English\nOrbs/stone_name,Stone\nOrbs/dagger_name,Dagger\nOrbs/level_short,Level {[ORB_LEVEL]}\n");
            GameObject stone = Orb("Stone", 1, Orb("Stone", 2, null));
            _dagger = Orb("Dagger", 1, null);

            _deck = ScriptableObject.CreateInstance<DeckManager>();
            _deck.completeDeckOrbContainerPrefab = GameObject.CreateAsset("CompleteDeck").AddComponent<CompleteDeckOrbContainer>();
            foreach (string pool in new[] { "CommonOrbPool", "UncommonOrbPool", "RareOrbPool" })
            {
                typeof(DeckManager).GetProperty(pool).SetValue(_deck, new List<GameObject> { _dagger });
            }
            RelicSet globalRelics = ScriptableObject.CreateInstance<RelicSet>();
            Wire(globalRelics, "_relics", new List<Relic>());
            RelicManager relics = ScriptableObject.CreateInstance<RelicManager>();
            Wire(relics, "_globalRelics", globalRelics);
            Wire(relics, "_deckManager", _deck);
            Wire(_deck, "_relicManager", relics);
            _deck.InstantiateDeck(new List<GameObject> { stone });
            if (doublePrices)
            {
                Relic doubler = ScriptableObject.CreateInstance<Relic>();
                doubler.effect = RelicEffect.DOUBLE_COINS_AND_PRICES;
                relics.AddRelic(doubler);
            }
            CruciballManager cruciball = ScriptableObject.CreateInstance<CruciballManager>();
            CurrencyManager.Instance.ClearGold();
            CurrencyManager.Instance.AddGold(500, true);

            GameObject inputSystem = new GameObject("InputSystem") { tag = "InputSystem" };
            inputSystem.AddComponent<RewiredEventSystem>();
            inputSystem.AddComponent<ControllerMenuHookup>();

            PlayerHealthController player = Player(relics, cruciball);
            BattleUpgradeCanvas canvas = PostBattleCanvasBuilder.Build(null, _deck, relics, cruciball);
            canvas.ConfigureForPostBattleRewards(_deck, player);
            canvas.gameObject.SetActive(true);
            Run("wait 1");
        }

        /// <summary>An orb prefab: its attack (5 damage a peg and 7 on a crit at level 1, 2 more each level) and its ball.</summary>
        private static GameObject Orb(string name, int level, GameObject nextLevel)
        {
            GameObject orb = GameObject.CreateAsset(name);
            Attack attack = orb.AddComponent<Attack>();
            attack.locNameString = name.ToLowerInvariant();
            attack.locDescStrings = new string[0];
            attack.Level = level;
            attack.DamagePerPeg = 3 + 2 * level;
            attack.CritDamagePerPeg = 5 + 2 * level;
            attack.NextLevelPrefab = nextLevel;
            orb.AddComponent<CircleCollider2D>();
            orb.AddComponent<Rigidbody2D>();
            SpriteRenderer sprite = orb.CreateChild("Sprite").AddComponent<SpriteRenderer>();
            sprite.sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f));
            Wire(orb.AddComponent<PachinkoBall>(), "_renderer", sprite);
            return orb;
        }

        /// <summary>The battle's player at 50 of 100 health, with what a heal shows.</summary>
        private PlayerHealthController Player(RelicManager relics, CruciballManager cruciball)
        {
            GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            PostProcessVolume volume = camera.AddComponent<PostProcessVolume>();
            volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            volume.profile.AddSettings<Vignette>();
            camera.AddComponent<ScreenShaker>();

            GameObject go = new GameObject("Player") { tag = "Player" };
            go.SetActive(false);
            PlayerHealthController player = go.AddComponent<PlayerHealthController>();
            GameObject playerCanvas = go.CreateChild("PlayerCanvas");
            playerCanvas.AddComponent<Canvas>();
            GameObject floatingText = GameObject.CreateAsset("FloatingText");
            floatingText.AddComponent<TextMeshPro>();
            floatingText.AddComponent<FloatingText>();

            _health = ScriptableObject.CreateInstance<FloatVariable>();
            _health.Set(50f);
            FloatVariable maxHealth = ScriptableObject.CreateInstance<FloatVariable>();
            maxHealth.Set(100f);
            Wire(player, "_playerHealth", _health);
            Wire(player, "_maxPlayerHealth", maxHealth);
            Wire(player, "_relicManager", relics);
            Wire(player, "_cruciballManager", cruciball);
            Wire(player, "_damageFloatingTextPrefab", floatingText);
            Wire(player, "_damageFloatingTextStartPos", playerCanvas.CreateChild("TextStart").AddComponent<RectTransform>());
            Wire(player, "_healthText", playerCanvas.CreateChild("HealthText").AddComponent<TextMeshProUGUI>());
            Wire(player, "_barScript", playerCanvas.CreateChild("HealthBar").AddComponent<UpdateSlider>());
            Wire(player, "HealParticleAnim", go.CreateChild("HealAnim"));
            go.SetActive(true);
            return player;
        }

        private void Click(string name) => Click(GameHost.FindAny(name));

        private void Click(GameObject go)
        {
            Assert.True(HostEvents.Click(go), go.name + " cannot be clicked");
            Run("wait 0.5");
        }

        private static int Price(string button) => Price(GameHost.FindAny(button));

        private static int Price(GameObject button) => int.Parse(button.GetComponentInChildren<SimpleCostText>(true).GetComponent<TMP_Text>().text);

        /// <summary>Sets a serialized field as the inspector would.</summary>
        private static void Wire(object target, string field, object value)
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
