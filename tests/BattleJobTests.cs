using System.Collections.Generic;
using System.Linq;
using Battle;
using Battle.Enemies;
using Battle.PegBehaviour;
using Battle.StatusEffects;
using Currency;
using Data;
using Host;
using Map;
using PeglinUI.OrbDisplay;
using PeglinUI.PostBattle;
using Relics;
using Saving;
using TMPro;
using UI.OrbDisplay;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The battle as the host builds it, driven with the host's commands. Opened on its own it is
    /// the easy battle (a slime in slot 2 and an archer in slot 4, 30 and 20 HP) with the battle
    /// sampler deck. A shot aimed at (0, -3) falls straight down from (0, 4) onto the bomb at (0, 2.5);
    /// one aimed at (6, -3) passes the bomb and hits Peg6 at (1.5, 2.5) first.
    /// The random seed is fixed, so each shot takes the same path every run.
    /// </summary>
    public class BattleJobTests : HostTest, System.IDisposable
    {
        private readonly Xunit.Abstractions.ITestOutputHelper _log;

        public BattleJobTests(Xunit.Abstractions.ITestOutputHelper log)
        {
            _log = log;
        }

        // The battle's report goes with the test's result.
        void System.IDisposable.Dispose()
        {
            foreach (string line in BattleReport.Lines) _log.WriteLine(line);
            Dispose();
        }

        private static EnemyManager Enemies => Battle.GetComponent<EnemyManager>();
        private static Enemy Slime => Enemies.Enemies.First(e => e.name.StartsWith("Slime"));
        private static Enemy Archer => Enemies.Enemies.First(e => e.name.StartsWith("Archer"));
        private static PlayerHealthController Player => Object.FindObjectOfType<PlayerHealthController>();
        private static PlayerStatusEffectController PlayerStatus => Player.GetComponent<PlayerStatusEffectController>();
        private static PachinkoBall Ball => Battle.activePachinkoBall.GetComponent<PachinkoBall>();
        private static T Find<T>(string name) where T : Component => GameHost.FindAny(name).GetComponent<T>();
        private static Peg Peg(string name) => Battle.GetComponentsInChildren<Peg>(true).First(p => p.name == name);

        // ---- 14 battle-setup ----

        [Fact]
        public void SetupPlacesTheBoardEnemiesSpecialPegsCoinsAndBombAndDrawsTheFirstOrb()
        {
            string output = Boot();
            Assert.Contains("scene Battle", output);
            WaitUntilArmed();

            Assert.Equal(new[] { "Slime 30/30 HP", "Archer 20/20 HP" }, Report().Where(l => l.StartsWith("Slime") || l.StartsWith("Archer")));
            Assert.Equal(2, Battle.pegManager.CountSpecialPegsOnBoard(global::Peg.PegType.CRIT));
            Assert.Equal(2, Battle.pegManager.CountSpecialPegsOnBoard(global::Peg.PegType.RESET));
            // A battle opened on its own puts 50 coins on the board.
            Assert.Equal(50, Battle.GetComponentsInChildren<global::Peg>().Sum(p => p.NumCoins()));
            Assert.Single(Battle.GetComponentsInChildren<Bomb>());
            // The sampler deck's seven orbs are shuffled; the first is drawn, armed, and shown.
            Assert.Equal(6, GameAssets.DeckManager.shuffledDeck.Count);
            string drawn = Battle.activePachinkoBall.GetComponent<Battle.Attacks.Attack>().GetNameWithLevel();
            Assert.Contains("orb drawn: " + drawn + ", 6 left in the deck", Report());
            UpcomingOrbDisplay shown = Object.FindObjectsOfType<UpcomingOrbDisplay>().Single(d => d.transform.position == new Vector3(10f, 4.5f, 0f));
            Assert.Equal(drawn, shown.attack.GetNameWithLevel());
        }

        [Fact]
        public void AMapBattlesWaveEnemyIsShownUpcomingThenEntersOnTheSecondTurn()
        {
            OpenNodeBattle(() => GameAssets.EasyBattles[0]);
            Assert.Equal(2, Enemies.Enemies.Count);
            Assert.NotNull(GameHost.FindAny("EnemyInfoElement(Clone)"));

            Shoot(6, -3);
            Assert.Equal(3, Enemies.Enemies.Count);
            Assert.Contains("Bomber 24/24 HP", Report());
            Assert.Null(GameHost.FindAny("EnemyInfoElement(Clone)"));
        }

        [Fact]
        public void TwoWaveEnemiesEnteringTogetherLeaveTheScrollFull()
        {
            // Twelve wave bombers, two on the second turn and ten far later; the scroll shows ten.
            OpenNodeBattle(() =>
            {
                MapDataBattle battle = GameAssets.EasyBattles[0];
                GameObject bomber = battle.waveGroups[0].waveData[0].spawnData.enemyPrefab;
                battle.waveGroups[0].waveData = Enumerable.Range(0, 12)
                    .Select(i => new WaveGroup.WaveData { turnNumber = i < 2 ? 1 : 50, spawnData = { enemyPrefab = bomber } }).ToList();
                return battle;
            });
            Shoot(6, -3);
            Assert.Equal(4, Enemies.Enemies.Count);
            Assert.Equal(10, Object.FindObjectsOfType<EnemyInfoElement>().Length);
        }

        [Fact]
        public void FiringBeforeTheOrbIsArmedDoesNothing()
        {
            Boot();
            Run("aim 0 -3", "press Confirm", "click FireButton");
            WaitUntilArmed();
            Assert.DoesNotContain(Report(), l => l.StartsWith("shot fired"));
            Assert.True(Ball.IsAiming());
        }

        // ---- 15 shoot ----

        [Fact]
        public void AnAimedShotBouncesThroughThePegsAndEachHitAddsTheOrbsDamage()
        {
            Open("Stone");
            Run("aim 1 -3");
            Assert.Contains(Report(), l => l.StartsWith("aim preview: 35 points"));
            Shoot(1, -3);

            List<string> hits = Report().Where(l => l.Contains(" peg hit: ")).ToList();
            Assert.NotEmpty(hits);
            // Stone: 2 a peg; the count shown after the last hit is what the slime takes.
            Assert.EndsWith("damage " + 2 * hits.Count, hits.Last());
            Assert.Contains("the ball left the board", Report());
            Assert.Equal(30 - 2 * hits.Count, Slime.CurrentHealth);
        }

        [Fact]
        public void ACritPegMakesEveryPegOfTheShotACritPeg()
        {
            Open("Stone");
            Peg("Peg6").ConvertPegToType(global::Peg.PegType.CRIT);
            Shoot(6, -3);

            Assert.Contains(Report(), l => l.StartsWith("crit peg hit: Peg6"));
            Assert.Contains("critical hit", Report());
            int pegs = Report().Count(l => l.Contains(" peg hit: ") && !l.StartsWith("crit"));
            // Stone: 3 a crit peg; the crit peg itself adds none.
            Assert.Equal(30 - 3 * pegs, Slime.CurrentHealth);
        }

        [Fact]
        public void ARefreshPegBringsBackThePoppedPegs()
        {
            Open("Stone");
            Shoot(-3, -3);
            List<global::Peg> popped = Battle.GetComponentsInChildren<global::Peg>().Where(p => p.IsDisabled()).ToList();
            Assert.NotEmpty(popped);

            Peg("Peg6").ConvertPegToType(global::Peg.PegType.RESET);
            Run("aim 6 -3", "press Confirm");
            WaitFor(() => Report().Any(l => l.StartsWith("refresh peg hit: Peg6")));
            Run("wait 0.02");
            Assert.All(popped, p => Assert.False(p.IsDisabled(), p.name));
        }

        [Fact]
        public void CoinsOnTheHitPegsBecomeGold()
        {
            Open("Stone");
            int coins = Battle.GetComponentsInChildren<global::Peg>().Sum(p => p.NumCoins());
            Shoot(6, -3);
            int collected = coins - Battle.GetComponentsInChildren<global::Peg>(true).Sum(p => p.NumCoins());
            Assert.True(collected > 0);
            Assert.Equal(collected, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(collected.ToString(), Find<TMP_Text>("GoldText").text);
        }

        [Fact]
        public void ASlimingOrbSlimesThePegsItHitsOnceAndTheyStayUp()
        {
            Open("Sludgorb");
            Shoot(6, -3);
            // The hit that slimes a peg does not pop it; a second hit pops it and wipes the slime.
            var hits = Report().Where(l => l.Contains(" peg hit: ")).Select(l => l.Split(' ')[3].TrimEnd(',')).GroupBy(n => n).ToList();
            Assert.Contains(hits, h => h.Count() == 1);
            foreach (var peg in hits)
            {
                Assert.Equal(peg.Count() == 1, Peg(peg.Key).slimeType == global::Peg.SlimeType.Slow);
                Assert.Equal(peg.Count() == 1, !Peg(peg.Key).IsDisabled());
            }
        }

        [Fact]
        public void ASlimingOrbSlimesTheLongPeg()
        {
            Open("Sludgorb");
            Shoot(5, -3);
            Assert.Contains("regular peg hit: LongPeg, damage 4", Report());
            Assert.Equal(Color.red, Peg("LongPeg").GetComponentInChildren<LongPegSlimeBehaviour>().GetComponent<MeshRenderer>().material.color);
        }

        [Fact]
        public void AShieldedPegTakesFourHitsThenPops()
        {
            Open(null);
            global::Peg peg = Peg("ShieldPeg");
            Assert.True(peg.shielded);
            for (int i = 0; i < 4; i++) peg.PegActivated();
            Assert.True(peg.shielded);
            Assert.False(peg.IsDisabled());
            peg.PegActivated();
            Assert.False(peg.shielded);
            Assert.True(peg.IsDisabled());
        }

        [Fact]
        public void AShieldBrokenAtOnceIsReportedDestroyedOnlyOnce()
        {
            Open(null);
            Relic relic = ScriptableObject.CreateInstance<Relic>();
            relic.name = relic.locKey = "ballwark_on_shield_break";
            relic.effect = RelicEffect.ADD_BALLWARK_WHEN_SHIELD_PEG_BROKEN;
            relic.sprite = GameAssets.BlankSprite();
            GameAssets.RelicManager.AddRelic(relic);
            // A wrecking orb breaks the shield; every shield on the board breaks later.
            Peg("ShieldPeg").BreakShieldPegImmediately();
            Battle.pegManager.BreakAllShieldPegs();
            Assert.Equal(5, PlayerStatus.EffectStrength(StatusEffectType.Ballwark));
        }

        [Fact]
        public void ANeverPopBallsBlockOnACritPegDoesNotOutlastTheCrit()
        {
            // The coin orb never pops crit pegs; once the turn's reset makes the peg regular again,
            // its next hit pops it.
            Open("Coinorb");
            global::Peg peg = Peg("Peg6");
            peg.GetComponentInChildren<PegCoinOverlay>()?.CollectCoins();
            peg.ConvertPegToType(global::Peg.PegType.CRIT);
            peg.DoPegCollision(Ball);
            Assert.False(peg.IsDisabled());
            peg.Reset();
            peg.DoPegCollision(Ball);
            Assert.True(peg.IsDisabled());

            // The long peg alike; between the hits the ball leaves it.
            global::Peg longPeg = Peg("LongPeg");
            longPeg.ConvertPegToType(global::Peg.PegType.CRIT);
            longPeg.DoPegCollision(Ball);
            Assert.False(longPeg.Cleared);
            ((LongPeg)longPeg).ManuallyEndHit();
            longPeg.Reset();
            longPeg.DoPegCollision(Ball);
            Assert.True(longPeg.Cleared);
        }

        [Fact]
        public void ALongPegShieldedByAnEarlierBallPopsOnceTheShieldIsGone()
        {
            // The shielding orb's fifth regular peg is the long peg, which its hit shields.
            Open("Aegorb");
            foreach (global::Peg peg in Battle.GetComponentsInChildren<RegularPeg>().Where(p => !p.shielded).Take(4))
                peg.DoPegCollision(Ball);
            LongPeg longPeg = (LongPeg)Peg("LongPeg");
            longPeg.DoPegCollision(Ball);
            Assert.True(longPeg.shielded);
            longPeg.BreakShieldPegImmediately();
            longPeg.ManuallyEndHit();

            // The next orb has no shielding: its hit pops the long peg.
            Run("click DiscardButton");
            WaitUntilArmed();
            longPeg.DoPegCollision(Ball);
            Assert.True(longPeg.Cleared);
        }

        [Fact]
        public void CoinsCollectedInTwoPayoutsAreAllPaid()
        {
            Open(null);
            global::Peg peg = Battle.GetComponentsInChildren<RegularPeg>().First(p => p.NumCoins() == 1);
            PegCoinOverlay coins = peg.GetComponentInChildren<PegCoinOverlay>();
            coins.AddCoins(3);
            // Three coins, then the last: the shorter payout ends first.
            coins.CollectCoins(3);
            coins.CollectCoin();
            Run("wait 2");
            Assert.Equal(4, CurrencyManager.Instance.GoldAmount);
            Assert.Equal(0, PegCoinOverlay.ongoingCoinCollections);
        }

        [Fact]
        public void ASquareWalkingPegInAGroupOffTheOriginWalksItsRectangleFromWhereItStands()
        {
            Open(null);
            Transform group = new GameObject("PegGroup").transform;
            group.position = new Vector3(-2f, -1f, 0f);
            // The busy board's walking peg: a rectangle 2.25 right and 1.5 down from its place.
            GameObject walker = Object.Instantiate(GameAssets.BusyBoard.PegLayoutPrefab.transform.Find("WalkingPeg").gameObject, group);
            Vector3 start = walker.transform.position;
            for (int step = 0; step < 40; step++)
            {
                Run("wait 0.1");
                Vector3 p = walker.transform.position;
                Assert.InRange(p.x, start.x - 0.01f, start.x + 2.26f);
                Assert.InRange(p.y, start.y - 1.51f, start.y + 0.01f);
            }
            Assert.NotEqual(start, walker.transform.position);
        }

        [Fact]
        public void AMultiballOrbSplitsAndTheShotEndsWhenBothBallsAreGone()
        {
            Open("Matryorb");
            Shoot(6, -3);
            List<string> report = Report();
            int attack = report.IndexOf("battle: do attack");
            Assert.Equal(2, report.Take(attack).Count(l => l == "the ball left the board"));
        }

        // ---- 16 attack ----

        [Fact]
        public void TheAttackHitsTheClickedTargetWithStatusAndRelicModifiers()
        {
            // The bramball's spell falls on its target (a stone's shot would hit the slime in front).
            Open("Bramball");
            Enemy archer = Archer, slime = Slime;
            Run("click Archer(Clone)");
            Assert.Contains("target: Archer", Report());
            // Strength 2 adds 2 a peg; the skull wand doubles each peg: (2 + 2) x 2 = 8 a peg.
            PlayerStatus.ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 2));
            GameAssets.RelicManager.AddRelic(GameAssets.Relic(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG));
            Shoot(1, -3);

            List<string> hits = Report().Where(l => l.Contains(" peg hit: ")).ToList();
            Assert.EndsWith("damage " + 8 * hits.Count, hits.Last());
            Assert.Equal(Mathf.Max(0, 20 - 8 * hits.Count), archer.CurrentHealth);
            Assert.Equal(30, slime.CurrentHealth);
        }

        [Fact]
        public void AnAttackStuckPastTheKillSwitchIsDroppedAndTheNextFiresOnce()
        {
            Open("Stone");
            // The player's attack clip stalls before its fire point; after ten seconds the battle goes on.
            Animator animator = Player.GetComponent<Animator>();
            animator.enabled = false;
            Shoot(6, -3);
            animator.enabled = true;
            Assert.Equal(30f, Slime.CurrentHealth);

            Shoot(6, -3);
            string last = Report().Last(l => l.Contains(" peg hit: "));
            Assert.Equal(30f - float.Parse(last.Substring(last.LastIndexOf(' '))), Slime.CurrentHealth);
        }

        [Fact]
        public void TheNextBattleKeepsOnlyItsOwnTargetingHandlers()
        {
            // The map's battle follows the battle opened on its own.
            OpenNodeBattle(() => GameAssets.EasyBattles[0]);
            Assert.Single(Enemy.OnEnemyClicked.GetInvocationList(), d => d.Target is TargetingManager);
        }

        // ---- 17 enemy-turn ----

        [Fact]
        public void EnemiesMoveAndAttackThroughTheBallwarkAndPoisonTicks()
        {
            Open("Bramball");
            Run("click Archer(Clone)");
            Slime.ApplyStatusEffect(new StatusEffect(StatusEffectType.Poison, 2));
            Assert.Equal("2", Slime.GetComponentInChildren<StatusEffectIcon>().transform.Find("Intensity").GetComponent<TMP_Text>().text);
            Archer.CurrentHealth = 20;
            PlayerStatus.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 2));
            float slimeX = Slime.transform.position.x;
            Shoot(-6, 0);

            // The slime steps one slot closer; the archer shoots for 3, of which the ballwark takes 2.
            Assert.True(Slime.transform.position.x < slimeX);
            Assert.Contains("Archer attacks for 3", Report());
            Assert.Equal(99f, Player.CurrentHealth);
            Assert.False(PlayerStatus.HasEffect(StatusEffectType.Ballwark));
            // Poison deals 10 a stack at the end of the turn and wears off by one.
            Assert.Equal(10f, Slime.CurrentHealth);
            Assert.Equal(1, Slime.GetEffectIntensity(StatusEffectType.Poison));
            Assert.Equal("1", Slime.GetComponentInChildren<StatusEffectIcon>().transform.Find("Intensity").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void AReflectTooWeakToReturnAPointSendsNothingBack()
        {
            Open("Stone");
            // A slime that shoots arrows, with 1 Reflect: 1% of the stone's shot floors to 0.
            Slime.Projectile = Archer.Projectile;
            Slime.ApplyStatusEffect(new StatusEffect(StatusEffectType.Reflect, 1));
            Shoot(6, -3);
            // Only the archer's 3.
            Assert.Equal(97f, Player.CurrentHealth);
        }

        [Fact]
        public void ABlockableSelfHitReturnsItsDamageToTheEnemiesOnce()
        {
            Host.Boot("LoseScene");
            GameAssets.DeckManager.InstantiateDeck(new List<GameObject> { GameAssets.Orb("Bloodorb") });
            SceneManager.LoadScene("Battle");
            WaitUntilArmed();
            Relic relic = ScriptableObject.CreateInstance<Relic>();
            relic.name = relic.locKey = "damage_return";
            relic.effect = RelicEffect.DAMAGE_RETURN;
            relic.sprite = GameAssets.BlankSprite();
            GameAssets.RelicManager.AddRelic(relic);
            // The discard costs 3 health; half of it, floored, goes back to each enemy.
            Run("click DiscardButton", "wait 0.5");
            Assert.Equal(29f, Slime.CurrentHealth);
            Assert.Equal(19f, Archer.CurrentHealth);
        }

        // ---- 18 discard-reload ----

        [Fact]
        public void OneDiscardATurnASecondIsRefused()
        {
            Open("Stone");
            GameObject first = Battle.activePachinkoBall;
            Run("click DiscardButton");
            Assert.Contains("orb discarded", Report());
            WaitUntilArmed();
            GameObject second = Battle.activePachinkoBall;
            Assert.NotSame(first, second);

            Run("click DiscardButton", "wait 1");
            Assert.Single(Report(), "orb discarded");
            Assert.Same(second, Battle.activePachinkoBall);
            Assert.Equal(1, Battle.NumShotsDiscarded);
        }

        [Fact]
        public void DiscardingTheLastOrbReloadsAfterAnEnemyTurnAndReshufflesTheDeck()
        {
            Open("Stone", deckSize: 1);
            Run("click DiscardButton");
            WaitUntilArmed();

            List<string> report = Report();
            int reload = report.IndexOf("reload: the deck is shuffled again");
            Assert.True(reload > 0);
            // The deck comes back, then the enemies take the reload turn before the next draw.
            Assert.True(report.IndexOf("Archer attacks for 3") > reload);
            Assert.True(report.FindIndex(l => l.StartsWith("orb drawn")) < reload);
            Assert.True(report.FindLastIndex(l => l.StartsWith("orb drawn")) > report.IndexOf("Archer attacks for 3"));
            Assert.Equal(97f, Player.CurrentHealth);
            Assert.Equal(6, GameAssets.DeckManager.shuffledDeck.Count);
        }

        [Fact]
        public void ADiscardEndedByItsButtonLeavesTheNextDiscardItsWholeBlock()
        {
            Open("Stone");
            GameAssets.RelicManager.AddRelic(GameAssets.Relic(RelicEffect.ADDITIONAL_DISCARD));
            int clicks = 0;
            PlayfieldMouseDetector.OnMouseClicked += () => clicks++;
            // The discard button held for a second, then released: the discard ends by its event.
            Assert.True(HostEvents.Press(GameHost.FindAny("DiscardButton")));
            Run("wait 1");
            HostEvents.Release();
            WaitUntilArmed();
            // The next discard, by a click on the orb shown, blocks the playfield for 1.5 seconds.
            Assert.True(HostEvents.Click(Object.FindObjectsOfType<UpcomingOrbDisplay>().Single(d => d.transform.position == new Vector3(10f, 4.5f, 0f)).gameObject));
            Run("wait 0.7", "click Playfield");
            Assert.Equal(2, Battle.NumShotsDiscarded);
            Assert.Equal(0, clicks);
        }

        [Fact]
        public void APlayfieldPressReleasedWhileADiscardBlocksStillEnds()
        {
            Open("Stone");
            int ups = 0;
            PlayfieldMouseDetector.OnMouseUp += () => ups++;
            Assert.True(HostEvents.Press(GameHost.FindAny("Playfield")));
            // A second touch on the discard button while the first is held.
            ExecuteEvents.Execute(GameHost.FindAny("DiscardButton"), new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
            HostEvents.Release();
            Assert.Contains("orb discarded", Report());
            Assert.Equal(1, ups);
        }

        // ---- 19 bombs ----

        [Fact]
        public void ABombHitTwiceIsThrownAtTheEnemies()
        {
            Open("Stone");
            Shoot(0, -3);

            List<string> report = Report();
            Assert.Contains("bomb peg hit: Bomb, the bomb goes off", report);
            Assert.Single(report, "a bomb explodes on the enemies");
            // 50 to every enemy: the archer, whom the shot does not reach, falls to it.
            Assert.True(report.IndexOf("Archer 0/20 HP") > report.IndexOf("a bomb explodes on the enemies"));
        }

        [Fact]
        public void ABombersHitRigsTheBombAndTheRiggedBombHurtsEveryEnemyAndThePlayer()
        {
            // The first map battle, whose wave brings the bomber; every enemy at 200 HP, so that none falls.
            OpenNodeBattle(() =>
            {
                MapDataBattle battle = GameAssets.EasyBattles[0];
                foreach (GameObject enemy in new[] { GameAssets.SlimeEnemy, GameAssets.ArcherEnemy, battle.waveGroups[0].waveData[0].spawnData.enemyPrefab })
                    enemy.GetComponent<Enemy>().StartingHealth = 200f;
                return battle;
            });
            for (int shot = 0; shot < 5 && !Battle.GetComponentInChildren<Bomb>().isRigged; shot++) Shoot(6, -3);
            Assert.Contains("Bomber attacks for 5", Report());
            Assert.True(Battle.GetComponentInChildren<Bomb>().isRigged);

            Dictionary<Enemy, float> health = Enemies.Enemies.ToDictionary(e => e, e => e.CurrentHealth);
            float player = Player.CurrentHealth;
            Run("aim 0 -3", "press Confirm");
            WaitFor(() => Report().Contains("a bomb explodes on the enemies"));
            // 150 to every enemy, 3 to the player.
            Assert.All(health, h => Assert.Equal(h.Value - 150f, h.Key.CurrentHealth));
            Assert.Equal(player - 3f, Player.CurrentHealth);
        }

        // ---- 20 victory and defeat ----

        [Fact]
        public void WinningOpensTheRewardsHealUpgradeAndBuyThenTheMapLoads()
        {
            Open("Stone");
            GameAssets.PlayerHealth.Set(50f);
            CurrencyManager.Instance.AddGold(100);
            Archer.CurrentHealth = 1;
            Slime.CurrentHealth = 1;
            Shoot(6, -3);
            Shoot(6, -3);
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);
            Assert.Contains("victory", Report());
            int gold = CurrencyManager.Instance.GoldAmount;

            // The heal: 20% of max health for 25 gold, once.
            float health = Player.CurrentHealth;
            Run("click HealButton", "wait 0.5", "click HealButton", "wait 0.5");
            Assert.Equal(health + 20f, Player.CurrentHealth);
            Assert.Equal(gold - 25, CurrencyManager.Instance.GoldAmount);

            // An upgrade: the dagger, from the deck grid, confirmed for 25; the next costs 35.
            Run("click UpgradeButton", "wait 0.5");
            UpgradeOptionClick(GameHost.FindAny("InventoryGrid"), "Dagger");
            Run("click ConfirmButton", "wait 0.5");
            Assert.Contains(DeckManager.completeDeck, o => o.name.StartsWith("Dagger-Lvl2"));
            Assert.Equal(gold - 50, CurrencyManager.Instance.GoldAmount);
            Assert.Equal("35", GameHost.FindAny("UpgradeButton").GetComponentInChildren<SimpleCostText>(true).GetComponent<TMP_Text>().text);

            // A suggested orb costs 25 too, which the gold left no longer covers: its price shows
            // red, and confirming it changes nothing.
            CurrencyManager.Instance.RemoveGold(CurrencyManager.Instance.GoldAmount - 10);
            GameObject suggestion = GameHost.FindAny("SuggestionOrbs").GetComponentInChildren<UpgradeOption>().gameObject;
            Assert.Equal(Color.red, suggestion.GetComponentInChildren<SimpleCostText>().GetComponent<TMP_Text>().color);
            int deck = DeckManager.completeDeck.Count;
            Assert.True(UnityEngine.EventSystems.HostEvents.Click(suggestion));
            Run("wait 0.5", "click ConfirmButton", "wait 0.5");
            Assert.Equal(deck, DeckManager.completeDeck.Count);
            Assert.Equal(10, CurrencyManager.Instance.GoldAmount);

            // Skip: no relic for an easy battle opened on its own; the map loads.
            string output = Run("click SkipButton", "wait 2");
            Assert.Contains("scene ForestMap", output);
        }

        [Fact]
        public void ThePoisonTickThatKillsTheLastEnemiesWithTheDeckEmptyWinsOnceWithoutAReload()
        {
            Open("Stone", deckSize: 1);
            foreach (Enemy enemy in Enemies.Enemies) enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Poison, 3));
            Shoot(-6, 0);
            Run("wait 5");

            Assert.Single(Report(), "victory");
            Assert.DoesNotContain("reload: the deck is shuffled again", Report());
            Assert.Equal(BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER, BattleController.CurrentBattleState);
        }

        [Fact]
        public void AfterOneSuggestedOrbIsBoughtTheOthersCanBeByClickAndByController()
        {
            // This seed offers three different orbs (buying one disables the suggestions of the same orb).
            Open("Stone", 2);
            CurrencyManager.Instance.AddGold(100);
            foreach (Enemy enemy in Enemies.Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);
            int deck = DeckManager.completeDeck.Count;

            Run("click SuggestionOrb1", "wait 0.5", "click ConfirmButton", "wait 0.5");
            Run("click SuggestionOrb2", "wait 0.5", "click ConfirmButton", "wait 0.5");
            // The third, from the second by the controller: a move right, then submit twice.
            Run("select SuggestionOrb2", "press UIHorizontal+", "wait 0.1", "press UISubmit", "wait 0.5", "press UISubmit", "wait 0.5");
            Assert.Equal(deck + 3, DeckManager.completeDeck.Count);
            Assert.Equal(100 - 25 - 30 - 35, CurrencyManager.Instance.GoldAmount);
        }

        [Fact]
        public void FromAMapNodeTheNodesBattleIsFoughtAndABossGrantsAChoiceOfRelics()
        {
            Host.Boot("LoseScene");
            StaticGameData.dataToLoad = GameAssets.BossBattle;
            StaticGameData.activeMapScene = HostScenes.CastleMap;
            SceneManager.LoadScene("Battle");
            Run("wait 0.1");
            Assert.Equal(new[] { "SlimeKing(Clone)", "Slime(Clone)" }, Enemies.Enemies.Select(e => e.name));
            // The boss has no bar of its own: it takes the boss health bar.
            Assert.Equal(GameHost.FindAny("BossHealthBar1"), Enemies.Enemies[0].HealthBarObj);
            WaitUntilArmed();
            foreach (Enemy enemy in Enemies.Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);

            Run("click SkipButton", "wait 1");
            Assert.True(GameHost.FindAny("RelicPanel").activeInHierarchy);
            Relic offered = GameHost.FindAny("RelicChoice1").GetComponentInChildren<RelicIcon>().relic;
            Assert.Equal(RelicRarity.BOSS, offered.globalRarity);
            // Inspecting a relic shows its name and description; confirming takes it.
            Run("click RelicChoice1", "wait 0.5");
            Assert.Equal(offered.englishDisplayName, Find<TMP_Text>("DetailsName").text);
            string output = Run("click ConfirmButton", "wait 2");
            Assert.True(GameAssets.RelicManager.RelicEffectActive(offered.effect));
            Assert.Contains("scene CastleMap", output);
        }

        [Fact]
        public void AfterTheRewardsTheNavigationShotFallsIntoASlotThatChoosesTheNextNode()
        {
            Open(null);
            StaticGameData.currentNode = Node("Here", Node("Left"), Node("Right"));
            foreach (Enemy enemy in Enemies.Enemies) enemy.CurrentHealth = 0;
            WaitFor(() => GameHost.FindAny("BattleUpgradeCanvas").activeInHierarchy);
            var loaded = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);

            Run("click SkipButton");
            for (int shot = 0; shot < 5 && loaded.Count == 0; shot++)
            {
                WaitFor(() => loaded.Count > 0 || Battle.IsNavigating() && Battle.activePachinkoBall != null && Ball.IsAiming());
                if (loaded.Count == 0) Run("aim 6 -3", "press Confirm", "wait 4");
            }
            Assert.Equal(new[] { "ForestMap" }, loaded);
            Assert.Contains(StaticGameData.chosenNextNodeIndex, new[] { 0, 1 });
        }

        private static Worldmap.MapNode Node(string name, params Worldmap.MapNode[] children)
        {
            Worldmap.MapNode node = new GameObject(name).AddComponent<Worldmap.MapNode>();
            node.ChildNodes = children;
            return node;
        }

        // ---- 21 deck-view ----

        [Fact]
        public void TheDeckViewListsTheDeckAndShowsAnOrb()
        {
            Open("Stone");
            Run("click DeckButton", "wait 0.5");
            UpgradeOption[] orbs = GameHost.FindAny("DeckGrid").GetComponentsInChildren<UpgradeOption>();
            Assert.Equal(7, orbs.Length);
            UpgradeOptionClick(GameHost.FindAny("DeckGrid"), "Mender");
            Assert.True(GameHost.FindAny("DeckOrbPanel").activeInHierarchy);
            Assert.Equal("Mender (Lvl 1)", GameHost.FindAny("DeckOrbPanel").transform.Find("Details/DetailsName").GetComponent<TMP_Text>().text);

            Run("click DeckBackButton", "wait 0.5");
            Assert.False(GameHost.FindAny("DeckContainer").activeInHierarchy);
            Assert.True(GameHost.FindAny("Playfield").activeInHierarchy);
        }

        // ---- 22 hud-tooltips ----

        [Fact]
        public void TheHudShowsGoldAndFloorAndHoveringShowsTheOrbAndStatusTooltips()
        {
            Open("Stone");
            CurrencyManager.Instance.AddGold(7, true);
            // The map, kept across scenes, names the floor when a scene loads.
            MapController.OnNodeSelectionEvent?.Invoke("Forest", 3, 0);
            Run("wait 0.1");
            Assert.Equal("7", Find<TMP_Text>("GoldText").text);
            Assert.Equal("Forest - Floor 3", Find<TMP_Text>("FloorText").text);

            // The orb in play, at (10, 4.5): its card after a short hover.
            Run("aim 10 4.5", "wait 0.5");
            Assert.Equal("Stone (Lvl 1)", Find<TMP_Text>("OrbName").text);
            Assert.Equal("2", Find<TMP_Text>("OrbDamage").text);

            // A status effect icon under the slime.
            Slime.ApplyStatusEffect(new StatusEffect(StatusEffectType.Poison, 3));
            Vector3 icon = Slime.GetComponentInChildren<StatusEffectIcon>().transform.position;
            Run(System.FormattableString.Invariant($"aim {icon.x} {icon.y}"), "wait 0.1");
            Assert.True(GameHost.FindAny("StatusEffectTooltip(Clone)").activeInHierarchy);
            Assert.StartsWith("Poison:", Find<TMP_Text>("StatusEffectTooltipDescription").text);
        }

        [Fact]
        public void AGoldChangeAddsUpRemovalsFoldInAfterTheirFlashAndAdditionsWaitForTheShot()
        {
            Open("Stone");
            CurrencyManager.Instance.AddGold(20, true);
            // A removal, then an addition before it folds in: one running total.
            CurrencyManager.Instance.RemoveGold(3);
            CurrencyManager.Instance.AddGold(10);
            Assert.Equal("+7", Find<TMP_Text>("GoldChangeText").text);
            Run("wait 1.5");
            Assert.Equal("27", Find<TMP_Text>("GoldText").text);

            // A later addition waits for the shot to end.
            CurrencyManager.Instance.AddGold(5);
            Run("wait 1.5");
            Assert.True(GameHost.FindAny("GoldChangeText").activeSelf);
            Assert.Equal("27", Find<TMP_Text>("GoldText").text);
        }

        [Fact]
        public void AfterTheHudIsHiddenAndShownAgainARemovalStillFoldsInAndTheFloorHasOneHandler()
        {
            Open("Stone");
            CurrencyManager.Instance.AddGold(20, true);
            int handlers = MapController.OnNodeSelectionEvent.GetInvocationList().Length;
            CurrencyManager.Instance.RemoveGold(1);
            Run("wait 1.5");
            GameHost.FindAny("PlayerInfo").SetActive(false);
            GameHost.FindAny("PlayerInfo").SetActive(true);

            CurrencyManager.Instance.RemoveGold(3);
            Run("wait 1.5");
            Assert.Equal("16", Find<TMP_Text>("GoldText").text);
            Assert.Equal(handlers, MapController.OnNodeSelectionEvent.GetInvocationList().Length);
        }

        // ---- helpers ----

        private string Boot(int seed = 1)
        {
            Random.InitState(seed);
            return Host.Boot("Battle");
        }

        /// <summary>
        /// Boots the battle on a board without crit and refresh pegs; the named orb (from the
        /// catalogue if the deck lacks it) goes on top of the shuffled deck before the first draw
        /// (with deckSize, only that many orbs stay), and the test waits until it is armed.
        /// </summary>
        private void Open(string firstOrb, int seed = 1, int deckSize = 0)
        {
            Boot(seed);
            // A plain board: the crit and refresh pegs the battle placed become regular again.
            foreach (global::Peg peg in Battle.GetComponentsInChildren<global::Peg>())
            {
                if (peg.IsSpecialPeg()) peg.Reset();
            }
            if (firstOrb != null)
            {
                Stack<GameObject> deck = GameAssets.DeckManager.shuffledDeck;
                List<GameObject> order = deck.ToList();
                GameObject wanted = order.FirstOrDefault(o => o.name.StartsWith(firstOrb)) ?? GameAssets.Orb(firstOrb);
                order.Remove(wanted);
                order.Insert(0, wanted);
                if (deckSize > 0) order = order.Take(deckSize).ToList();
                deck.Clear();
                for (int i = order.Count - 1; i >= 0; i--) deck.Push(order[i]);
            }
            WaitUntilArmed();
        }

        /// <summary>A map node's battle, as the map loads it, until the first orb is armed.</summary>
        private void OpenNodeBattle(System.Func<MapDataBattle> battle)
        {
            Boot();
            StaticGameData.dataToLoad = battle();
            StaticGameData.activeMapScene = HostScenes.ForestMap;
            SceneManager.LoadScene("Battle");
            WaitUntilArmed();
        }

        private static List<string> Report() => BattleReport.Lines;

        /// <summary>Until the orb is armed and shown in the orb display.</summary>
        private void WaitUntilArmed()
        {
            WaitFor(Armed);
        }

        /// <summary>Aims at the point, fires and waits until the next orb is armed or the battle is over.</summary>
        private void Shoot(float x, float y)
        {
            Run(System.FormattableString.Invariant($"aim {x} {y}"), "press Confirm");
            Assert.Contains(Report(), l => l.StartsWith("shot fired"));
            WaitFor(() => Armed() || BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER);
        }

        private void UpgradeOptionClick(GameObject grid, string orb)
        {
            GameObject option = grid.GetComponentsInChildren<UpgradeOption>()
                .First(o => o.SpecifiedOrb.name.StartsWith(orb)).gameObject;
            Assert.True(UnityEngine.EventSystems.HostEvents.Click(option));
            Run("wait 0.5");
        }
    }
}
