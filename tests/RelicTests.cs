/*
 * Exercises the relic manager on assets built in code: NewRelic makes a relic per effect,
 * NewRelicManager puts relics in a global relic set and Wire sets private serialized fields by
 * reflection, as the inspector would. Most tests call the manager directly with no scene loaded;
 * those that draw offers fill the pools and call SetupInternalRelicPools first. The save test
 * writes through SaveManager into the test's folder and loads into a second manager built on the
 * same relics. The last test boots the Battle scene, shoots two seeded stones and reads the battle
 * report.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battle.Attacks;
using Data.Deck;
using Host;
using Relics;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The relic manager asset as the scenes share it: held relics, the run's pools, the deck and
    /// the run save. Assets are wired the way the inspector would wire them.
    /// </summary>
    public class RelicTests : HostTest
    {
        [Fact]
        public void AUsedRelicMustBeHeldAndItsChargesAreCounted()
        {
            Relic firstHitShield = NewRelic(RelicEffect.PREVENT_FIRST_DAMAGE, RelicRarity.COMMON);
            RelicManager relics = NewRelicManager(firstHitShield);
            int uses = 0;
            // Kept in a local so the finally block removes the same delegate from the static
            // event.
            RelicManager.RelicUsed countUse = relic => uses++;
            RelicManager.OnRelicUsed += countUse;
            try
            {
                // Not held yet, so the use fails and the event does not fire.
                Assert.False(relics.AttemptUseRelic(RelicEffect.PREVENT_FIRST_DAMAGE));

                relics.AddRelic(firstHitShield);
                Assert.True(relics.RelicEffectActive(RelicEffect.PREVENT_FIRST_DAMAGE));
                Assert.Equal(0, uses);
                Assert.True(relics.AttemptUseRelic(RelicEffect.PREVENT_FIRST_DAMAGE));
                Assert.Equal(1, uses);

                // One charge a battle: spent until the next battle starts.
                Assert.False(relics.AttemptUseRelic(RelicEffect.PREVENT_FIRST_DAMAGE));
                Assert.False(relics.RelicEffectActive(RelicEffect.PREVENT_FIRST_DAMAGE));
                // ResetBattleRelics is the battle-start step that gives the charge back.
                relics.ResetBattleRelics();
                Assert.True(relics.AttemptUseRelic(RelicEffect.PREVENT_FIRST_DAMAGE));
                Assert.Equal(2, uses);
            }
            finally
            {
                RelicManager.OnRelicUsed -= countUse;
            }
        }

        [Fact]
        public void ARarityPickNeverRepeatsNorOffersAHeldRelic()
        {
            Relic held = NewRelic(RelicEffect.ADDITIONAL_CRIT1, RelicRarity.COMMON);
            Relic[] others =
            {
                NewRelic(RelicEffect.ADDITIONAL_REFRESH1, RelicRarity.COMMON),
                NewRelic(RelicEffect.HEAL_ON_RELOAD, RelicRarity.COMMON),
                NewRelic(RelicEffect.CRIT_BONUS_DMG, RelicRarity.COMMON),
            };
            RelicManager relics = NewRelicManager(held);
            // A relic set may list a relic twice.
            relics.CommonRelicPool.AddRange(new[] { held, others[0], others[1], others[1], others[2] });
            // Runs after the AddRange so the internal pools are built from the lists just filled.
            relics.SetupInternalRelicPools();
            relics.AddRelic(held);

            // Picks are random, so the rules are checked over twenty offers: asked for five, the
            // pool yields only three distinct relics, since the held one is left out and the
            // repeated one counts once.
            for (int i = 0; i < 20; i++)
            {
                Relic[] offer = relics.GetMultipleRelicsOfRarity(5, RelicRarity.COMMON, true);
                Assert.Equal(3, offer.Length);
                Assert.Equal(offer.Length, offer.Distinct().Count());
                Assert.DoesNotContain(held, offer);
            }
        }

        [Fact]
        public void TakingTheOrbRelicAddsAndUpgradesOrbsInTheDeck()
        {
            // Stone upgrades to Stone2, which has no next level.
            GameObject stoneLevel2 = NewOrb("Stone2", null);
            GameObject stone = NewOrb("Stone", stoneLevel2);
            var deck = ScriptableObject.CreateInstance<DeckManager>();
            deck.completeDeckOrbContainerPrefab = GameObject.CreateAsset("Deck").AddComponent<CompleteDeckOrbContainer>();
            // The class setup fills the orb pools; every rarity holds the stone here.
            foreach (string pool in new[] { "CommonOrbPool", "UncommonOrbPool", "RareOrbPool" })
            {
                // The pool lists are set through their public property setters, found by name.
                typeof(DeckManager).GetProperty(pool).SetValue(deck, new List<GameObject> { stone });
            }
            Relic orbRelic = NewRelic(RelicEffect.ADD_ORBS_AND_UPGRADE, RelicRarity.RARE);
            RelicManager relics = NewRelicManager(orbRelic);
            // The two assets refer to each other, so both sides are wired.
            Wire(relics, "_deckManager", deck);
            Wire(deck, "_relicManager", relics);
            // The deck starts with a single stone.
            deck.InstantiateDeck(new List<GameObject> { stone });

            relics.AddRelic(orbRelic);

            // Two stones added, then the four upgrades take all three stones to level 2.
            Assert.Equal(3, DeckManager.DeckSize);
            // Only Stone2 was made without a next level, so a null one means every orb is at level
            // 2.
            Assert.All(DeckManager.completeDeck, orb => Assert.Null(orb.GetComponent<Attack>().NextLevelPrefab));
        }

        [Fact]
        public void HeldRelicsPoolsAndSpentChargesSurviveTheRunSave()
        {
            Relic a = NewRelic(RelicEffect.ADDITIONAL_CRIT1, RelicRarity.COMMON);
            Relic b = NewRelic(RelicEffect.HEAL_ON_RELOAD, RelicRarity.COMMON);
            Relic c = NewRelic(RelicEffect.CRIT_BONUS_DMG, RelicRarity.COMMON);
            Relic lastStand = NewRelic(RelicEffect.PREVENT_LETHAL_DAMAGE, RelicRarity.RARE);
            RelicManager relics = NewRelicManager(a, b, c, lastStand);
            relics.CommonRelicPool.AddRange(new[] { a, b, c });
            relics.RareRelicPool.Add(lastStand);
            relics.SetupInternalRelicPools();
            relics.AddRelic(a);
            relics.AddRelic(lastStand);
            // Spent before the save, so the load can show it kept.
            Assert.True(relics.AttemptUseRelic(RelicEffect.PREVENT_LETHAL_DAMAGE));

            // The manager writes its state into the run data and SaveRun writes that to the
            // folder; after the load request a second manager on the same global set reads it.
            relics.SaveRelicData();
            SaveManager.SaveRun();
            SaveManager.RequestLoad();
            RelicManager loaded = NewRelicManager(a, b, c, lastStand);
            loaded.LoadRelicData();

            Assert.True(loaded.RelicEffectActive(RelicEffect.ADDITIONAL_CRIT1));
            Assert.False(loaded.RelicEffectActive(RelicEffect.HEAL_ON_RELOAD));
            // The run's one charge stays spent.
            Assert.False(loaded.AttemptUseRelic(RelicEffect.PREVENT_LETHAL_DAMAGE));
            // The pools come back without the held relics: commons keep b and c, and the rare
            // pool, which held only the last-stand relic, is empty.
            Relic[] commons = loaded.GetMultipleRelicsOfRarity(5, RelicRarity.COMMON, true);
            Assert.Equal(new HashSet<Relic> { b, c }, new HashSet<Relic>(commons));
            Assert.Empty(loaded.GetMultipleRelicsOfRarity(1, RelicRarity.RARE, true));
        }

        [Fact]
        public void TheRandomStatusRelicGivesEachEnemyHitOneEffectAtRandom()
        {
            // Seeds Unity's random generator so the effect each hit gets is the same on every run.
            Random.InitState(3);
            Host.Boot("Battle");
            GameAssets.RelicManager.AddRelic(GameAssets.Relic(RelicEffect.RANDOM_STATUS_EFFECT_ON_HIT));
            // Two stones pushed onto the shuffled deck become the two shots.
            GameAssets.DeckManager.shuffledDeck.Push(GameAssets.Orb("Stone"));
            GameAssets.DeckManager.shuffledDeck.Push(GameAssets.Orb("Stone"));
            foreach (string aim in new[] { "aim -6 0", "aim 6 -3" })
            {
                // Each shot waits until the next orb is armed, or until the battle is waiting on
                // its post-battle controller once the last enemy is dead.
                WaitFor(Armed);
                Run(aim, "press Confirm");
                WaitFor(() => Armed() || BattleController.CurrentBattleState == BattleController.BattleState.AWAITING_POST_BATTLE_CONTROLLER);
            }

            // The line after each attack is the enemy it hit: the slime got poison and, once the
            // poison killed it, the archer blind, each at its orb's intensity.
            List<string> hits = BattleReport.Lines.Where((line, i) => i > 0 && BattleReport.Lines[i - 1] == "battle: attacking").ToList();
            Assert.Collection(hits, hit => Assert.Matches("^Slime .* HP, poison 5$", hit), hit => Assert.Matches("^Archer .* HP, blind 1$", hit));
        }

        /// <summary>
        /// The relic's name and localisation key both come from its effect, so relics in a test
        /// differ by effect.
        /// </summary>
        private static Relic NewRelic(RelicEffect effect, RelicRarity rarity)
        {
            Relic relic = ScriptableObject.CreateInstance<Relic>();
            relic.name = effect.ToString();
            relic.locKey = effect.ToString().ToLowerInvariant();
            relic.effect = effect;
            relic.globalRarity = rarity;
            return relic;
        }

        /// <summary>A relic manager asset whose global relic set holds the relics given.</summary>
        private static RelicManager NewRelicManager(params Relic[] globalRelics)
        {
            RelicSet set = ScriptableObject.CreateInstance<RelicSet>();
            Wire(set, "_relics", new List<Relic>(globalRelics));
            RelicManager relics = ScriptableObject.CreateInstance<RelicManager>();
            Wire(relics, "_globalRelics", set);
            return relics;
        }

        /// <summary>An orb prefab as the host's assets hold one.</summary>
        private static GameObject NewOrb(string name, GameObject nextLevel)
        {
            GameObject orb = GameObject.CreateAsset(name);
            Attack attack = orb.AddComponent<Attack>();
            attack.locNameString = name.ToLowerInvariant();
            attack.locDescStrings = new string[0];
            attack.NextLevelPrefab = nextLevel;
            return orb;
        }

        /// <summary>Sets a serialized field as the asset's inspector would.</summary>
        private static void Wire(object target, string field, object value)
        {
            // GetField with these flags finds only fields declared on the object's own runtime
            // type, not private fields of a base class; a name it does not find leaves null and
            // SetValue then throws.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
