using System;
using System.Collections.Generic;
using System.Reflection;
using Battle;
using Battle.Pachinko.BallBehaviours;
using Battle.PegBehaviour;
using Data.Deck;
using Relics;
using TMPro;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The peg and deck rules a battle rests on, on pegs and decks built as their prefabs are.
    /// </summary>
    public class BoardDeckTests : HostTest
    {
        private readonly RelicManager _relics;
        private readonly GameObject _pegText;
        private readonly PegShieldOverlay _shield;
        private readonly List<Peg.PegType> _activations = new List<Peg.PegType>();

        public BoardDeckTests()
        {
            EngineLoop.Reset();
            _relics = ScriptableObject.CreateInstance<RelicManager>();
            _pegText = GameObject.CreateAsset("PegText");
            _pegText.AddComponent<TextMeshPro>();
            GameObject shield = GameObject.CreateAsset("Shield");
            shield.AddComponent<SpriteRenderer>();
            shield.AddComponent<Animator>();
            _shield = shield.AddComponent<PegShieldOverlay>();
        }

        [Fact]
        public void RegularPegPopsOnItsFirstHitOnly()
        {
            RegularPeg peg = NewPeg("Peg");
            Activate(peg);
            Run("wait 0.5");

            Assert.Equal(new[] { Peg.PegType.REGULAR }, _activations);
            Assert.True(peg.IsDisabled());
            Assert.True(peg.Cleared);
            Assert.False(peg.ShouldPopPegOnHit());
        }

        [Fact]
        public void ShieldedPegTakesFourHitsThenPops()
        {
            RegularPeg peg = NewPeg("Peg");
            peg.ApplyShielding();
            for (int i = 0; i < 4; i++)
            {
                Activate(peg);
            }

            Assert.Empty(_activations);
            Assert.True(peg.shielded);
            Assert.False(peg.IsDisabled());

            Activate(peg);
            Assert.Equal(new[] { Peg.PegType.REGULAR }, _activations);
            Assert.False(peg.shielded);
            Assert.True(peg.IsDisabled());
        }

        [Fact]
        public void RefreshBringsBackThePoppedPegs()
        {
            var pegs = new List<Peg> { NewPeg("A"), NewPeg("B"), NewPeg("C") };
            var pegManager = new PegManager(pegs, new Bomb[0], _relics, null, null);
            int refreshed = 0;
            pegManager.OnPegsRefreshed += count => refreshed = count;
            Activate(pegs[0]);
            Activate(pegs[1]);
            Run("wait 0.5");

            pegManager.ResetPegs(false);

            Assert.Equal(2, refreshed);
            Assert.All(pegs, peg => Assert.False(peg.IsDisabled()));
        }

        [Fact]
        public void DrawnOrbLeavesTheDeckAndAnEmptyDeckReshufflesTheSameOrbs()
        {
            DeckManager deck = NewDeck(Orb("A"), Orb("B"));
            bool emptied = false;
            DeckManager.DeckEmpty onEmpty = () => emptied = true;
            DeckManager.onDeckEmpty += onEmpty;
            try
            {
                GameObject first = deck.DrawBall();
                Assert.DoesNotContain(first, deck.shuffledDeck);
                Assert.False(emptied);
                GameObject second = deck.DrawBall();
                Assert.NotSame(first, second);
                Assert.True(emptied);
                Assert.Null(deck.DrawBall());

                deck.ShuffleBattleDeck();
                Assert.Equal(2, deck.shuffledDeck.Count);
                Assert.Contains(first, deck.shuffledDeck);
                Assert.Contains(second, deck.shuffledDeck);
            }
            finally
            {
                DeckManager.onDeckEmpty -= onEmpty;
            }
        }

        [Fact]
        public void PersistentOrbIsDrawnAgainOncePerLevel()
        {
            GameObject orb = Orb("Persistent");
            Wire(orb.AddComponent<PersistentOrb>(), "_persistLevel", 1);
            DeckManager deck = NewDeck(orb);

            GameObject first = deck.DrawBall();
            Assert.Same(first, deck.DrawBall());
            Assert.Null(deck.DrawBall());
        }

        private void Activate(Peg peg)
        {
            Peg.PegHitEvent record = (type, hit) => _activations.Add(type);
            Peg.OnPegActivated += record;
            try
            {
                peg.PegActivated();
            }
            finally
            {
                Peg.OnPegActivated -= record;
            }
        }

        /// <summary>
        /// A round peg as its prefab holds it: solid collider and trigger on, the popped and special
        /// ones off.
        /// </summary>
        private RegularPeg NewPeg(string name)
        {
            GameObject prefab = GameObject.CreateAsset(name);
            prefab.AddComponent<SpriteRenderer>();
            RegularPeg peg = prefab.AddComponent<RegularPeg>();
            Wire(peg, "_collider", Collider(prefab, false, true));
            Wire(peg, "_trigger", Collider(prefab, true, true));
            Wire(peg, "_poppedPegTrigger", Collider(prefab, true, false));
            Wire(peg, "_poppedPegCollider", Collider(prefab, false, false));
            Wire(peg, "_specialPegCollider", Collider(prefab, false, false));
            Wire(peg, "pegShieldOverlayPrefab", _shield);
            peg.pegTextPrefab = _pegText;
            peg.relicManager = _relics;
            return Object.Instantiate(peg);
        }

        private static CircleCollider2D Collider(GameObject prefab, bool trigger, bool enabled)
        {
            CircleCollider2D collider = prefab.AddComponent<CircleCollider2D>();
            collider.isTrigger = trigger;
            collider.enabled = enabled;
            return collider;
        }

        private static GameObject Orb(string name)
        {
            return GameObject.CreateAsset(name);
        }

        private static DeckManager NewDeck(params GameObject[] orbs)
        {
            DeckManager deck = ScriptableObject.CreateInstance<DeckManager>();
            GameObject container = GameObject.CreateAsset("BattleDeck");
            deck.battleDeckOrbContainerPrefab = container.AddComponent<BattleDeckOrbContainer>();
            DeckManager.completeDeck = new List<GameObject>(orbs);
            deck.ShuffleCompleteDeck(true);
            return deck;
        }

        /// <summary>Sets a serialized field as a scene file would, private ones included.</summary>
        private static void Wire(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }

            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
