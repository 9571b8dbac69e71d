// The orb catalogue: orbs of the other attack kinds (blinding, echoing, thorned, targeted strikes,
// the spear throw) and the ball behaviours and attack parts that the orbs the tests play do not
// carry. The first class never meets them (their own rarity is "not present"); each carries a
// rarity for one of the other classes, so the deck manager's class pools hold them and the shop,
// the rewards and the minigame offer them in that class's runs. They are registered under
// Resources like every orb, so a saved deck loads them.
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Attacks.AttackBehaviours;
using Battle.Attacks.DamageModifiers;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using Battle.Pachinko.BallBehaviours.Coins;
using Battle.StatusEffects;
using ClassSystem;
using I2.Loc;
using Peglin.ClassSystem;
using UnityEngine;
using UnityEngine.Events;

namespace Host
{
    public static partial class GameAssets
    {
        /// <summary>The deck manager's pool: the shared offered orbs, then the catalogue's.</summary>
        public static OrbPool ClassOrbs { get; private set; }

        /// <summary>The physics layer of a ball that revives the popped pegs it touches.</summary>
        public const int ReviveBallLayer = 19;

        static partial void CreateOrbCatalog()
        {
            var catalog = new List<GameObject>();

            // ---- Attack kinds and attack parts ----

            GameObject smoke = Projectile<BlindAttack>("Smokorb", "Blinds its target; a crit comes from behind the enemies. Every enemy is blinded after it.", 2f, 3f);
            smoke.AddComponent<ReverseAttack>().onlyOnCrit = true;
            smoke.AddComponent<GrantStatusToEnemiesAfterAttack>().effects = new[] { new StatusEffect(StatusEffectType.Blind, 1) };
            catalog.Add(For(smoke, Class.Roundrel, PachinkoBall.OrbRarity.COMMON));

            GameObject echo = Projectile<EchoAttack>("Echorb", "Adds half the previous attack's damage; 2 more to the whole attack, never reduced by an enemy.", 2f, 4f);
            echo.AddComponent<LocalizationParamsManager>();
            echo.AddComponent<AttackFlatDamageModifier>().Set("_flatDamage", 2f);
            echo.AddComponent<IgnoreNegativeDamageMods>();
            catalog.Add(For(echo, Class.Balladin, PachinkoBall.OrbRarity.UNCOMMON));

            GameObject thorn = Projectile<ThornAttack>("Thornorb", "Thorns its target; 1 more a peg, and that bonus counts for crits too.", 2f, 3f);
            thorn.AddComponent<AttackBaseDamageModifier>().Set("_normalDamageMod", 1f);
            thorn.AddComponent<AttackDamageModifiableRules>().regularBoostAppliesToCrit = true;
            catalog.Add(For(thorn, Class.Roundrel, PachinkoBall.OrbRarity.UNCOMMON));

            // A strike from above that jumps from each peg it hits to the nearest other two.
            GameObject spark = Targeted("Sparkorb", "Strikes its target from above; each peg hit zaps the two nearest pegs.", 2f, 4f,
                SpellPrefab("SparkorbSpell"), SpellPrefab("SparkorbCritSpell"));
            ThunderOrbPachinko zap = spark.AddComponent<ThunderOrbPachinko>();
            zap.numZaps = 2;
            LineRenderer zapLine = spark.CreateChild("ZapLine").AddComponent<LineRenderer>();
            zapLine.material = new Material(Shader.Find("ZapLine"));
            zap.Set("_line", zapLine);
            catalog.Add(For(spark, Class.Spinventor, PachinkoBall.OrbRarity.UNCOMMON));

            // A spear thrown high: the spears fall on the target when it reaches the top.
            GameObject ballanx = Targeted("Ballanx", "Throws a spear high; spears rain on its target.", 3f, 5f,
                BallanxSpell("BallanxSpell"), BallanxSpell("BallanxCritSpell"));
            catalog.Add(For(ballanx, Class.Balladin, PachinkoBall.OrbRarity.RARE));

            // An offering: each firing costs health (one more each time) and raises max health.
            GameObject offering = Targeted("Offerorb", "A portal takes an offering: costs 2 health (1 more each firing), gives 1 max health.", 4f, 6f,
                OfferingSpell("OfferorbSpell"), OfferingSpell("OfferorbCritSpell"));
            AttackDamagesSelf cost = offering.AddComponent<AttackDamagesSelf>();
            cost.selfDamage = 2f;
            cost.selfDamageIncrease = 1f;
            offering.AddComponent<AdjustMaxHPOnFire>().maxHPChange = 1f;
            catalog.Add(For(offering, Class.Balladin, PachinkoBall.OrbRarity.UNCOMMON));

            // Blood for strength: every 12 pegs cost 2 health for 1 strength, which counts double for it.
            GameObject blood = Projectile<ProjectileAttack>("Bloodorb", "Every 12 pegs: take 2 damage, gain 1 strength (doubled for it). Hurts 1 for each enemy hit, 3 when discarded.", 2f, 3f);
            SelfDamageAndBuffOnPegsHit buff = blood.AddComponent<SelfDamageAndBuffOnPegsHit>();
            buff.selfDamage = 2f;
            buff.numberOfPegs = 12f;
            blood.AddComponent<StatusEffectDamageBooster>();
            blood.AddComponent<DamageSelfOnDiscard>().selfDamage = 3f;
            foreach (string shot in new[] { "_shotPrefab", "_criticalShotPrefab" })
            {
                ShotOf(blood, shot).AddComponent<SelfDamagePerEnemyHit>().selfDamage = 1;
            }
            catalog.Add(For(blood, Class.Balladin, PachinkoBall.OrbRarity.COMMON));

            // ---- Ball behaviours ----

            GameObject magnet = Projectile<ProjectileAttack>("Magnorb", "Pulls towards the pegs near it for 4 seconds, then weaker for 8.", 2f, 4f);
            MagnetBehavior pull = magnet.AddComponent<MagnetBehavior>();
            pull.defaultFullStrengthDuration = 4f;
            pull.defaultFadingDuration = 8f;
            catalog.Add(For(magnet, Class.Spinventor, PachinkoBall.OrbRarity.COMMON));

            GameObject egg = Projectile<ProjectileAttack>("Eggorb", "Cracks on the first peg it hits (slimy pegs aside).", 6f, 9f);
            RuntimeAnimatorController crack = new RuntimeAnimatorController();
            crack.AddState("whole", new AnimationClip { length = 1f, isLooping = true });
            crack.AddState("Crack", new AnimationClip { length = 0.4f });
            crack.AddParameter("Crack", AnimatorControllerParameterType.Trigger);
            egg.transform.Find("Sprite").gameObject.AddComponent<Animator>().runtimeAnimatorController = crack;
            // Its trail is hidden a moment after it cracks.
            egg.CreateChild("Trail").AddComponent<TrailRenderer>();
            egg.AddComponent<EggPachinko>();
            catalog.Add(For(egg, Class.Roundrel, PachinkoBall.OrbRarity.COMMON));

            // Splits on its first peg; the split ice keeps the look it had then.
            GameObject icicle = Projectile<ProjectileAttack>("Icicle", "Splits in two on its first peg hit; glints while a crit is active.", 2f, 5f);
            icicle.AddComponent<Multiball>().multiballLevel = 1;
            icicle.AddComponent<IceOrbPachinko>();
            icicle.AddComponent<ChangeSpriteOnCrit>().dullSprite = BlankSprite();
            catalog.Add(For(icicle, Class.Spinventor, PachinkoBall.OrbRarity.RARE));

            GameObject fresh = Projectile<ProjectileAttack>("Refreshorb", "Refreshes the board every 7 pegs (10 times at most) and when discarded; every 2 refreshes give 1 balance.", 1f, 2f);
            fresh.AddComponent<RefreshBoardOnPegHits>();
            fresh.AddComponent<RefreshBoardOnDiscard>();
            GainStatusEffectOnRefresh balance = fresh.AddComponent<GainStatusEffectOnRefresh>();
            balance.statusEffect = StatusEffectType.Balance;
            balance.intensity = 1;
            balance.numberOfRefreshToTrigger = 2;
            catalog.Add(For(fresh, Class.Spinventor, PachinkoBall.OrbRarity.UNCOMMON));

            // Drawn twice; each draw refreshes the board at the cost of 1 health a peg brought back.
            GameObject drain = Projectile<ProjectileAttack>("Drainorb", "Comes back once. Drawn: refreshes the board, 1 damage a peg refreshed. Leaving the board refreshes it.", 2f, 3f);
            drain.AddComponent<PersistentOrb>();
            drain.AddComponent<RefreshBoardOnDrawAndDamageSelf>();
            drain.AddComponent<RefreshBoardOnPachinkoExit>();
            catalog.Add(For(drain, Class.Spinventor, PachinkoBall.OrbRarity.RARE));

            GameObject shuffle = Projectile<ProjectileAttack>("Shufflorb", "Moves the crit and refresh pegs every 5 pegs and when discarded.", 2f, 4f);
            shuffle.AddComponent<ShuffleSpecialPegsOnHit>();
            shuffle.AddComponent<ShuffleSpecialPegsOnDiscard>();
            shuffle.AddComponent<TeleportToTop>();
            catalog.Add(For(shuffle, Class.Roundrel, PachinkoBall.OrbRarity.UNCOMMON));

            // Coins for damage: it coins pegs, takes their coins as hits and keeps a crit all turn.
            GameObject coin = Projectile<ProjectileAttack>("Coinorb", "Coins the first peg and every 4th; each coin taken is one more hit. Never pops crit pegs or coined pegs.", 1f, 3f);
            coin.AddComponent<DontPopSpecialPegsOnHit>().dontPopPegsWithCoins = true;
            AddCoinsToHitPegs coins = coin.AddComponent<AddCoinsToHitPegs>();
            coins.hitsUntilAdd = 4;
            coins.addToFirstPeg = true;
            coin.AddComponent<CoinsContributeToDamage>();
            catalog.Add(For(coin, Class.Roundrel, PachinkoBall.OrbRarity.RARE));

            GameObject wreck = Projectile<ProjectileAttack>("Wreckorb", "Destroys the pegs it hits, breaks shields, sets bombs off; rigged bombs hurt 1 less this turn.", 2f, 3f);
            wreck.AddComponent<DestroyPegsOnHit>();
            wreck.AddComponent<BreakPegShieldOnHit>();
            wreck.AddComponent<DetonateBomb>();
            wreck.AddComponent<ReduceRiggedDamageThisTurn>();
            catalog.Add(For(wreck, Class.Spinventor, PachinkoBall.OrbRarity.COMMON));

            GameObject shield = Projectile<ProjectileAttack>("Aegorb", "Every 5th peg becomes a shield peg and gives 1 ballwark.", 2f, 3f);
            shield.AddComponent<CreateShieldPegsOnPegHits>();
            catalog.Add(For(shield, Class.Balladin, PachinkoBall.OrbRarity.COMMON));

            // Touches popped pegs too (its layer meets theirs) and brings them back stronger.
            GameObject revive = Projectile<ProjectileAttack>("Revivorb", "Brings back the pegs it touches, popped ones too, each 1 stronger.", 1f, 2f);
            revive.layer = ReviveBallLayer;
            revive.AddComponent<ResetPegOnCollision>().buffAmount = 1;
            catalog.Add(For(revive, Class.Spinventor, PachinkoBall.OrbRarity.UNCOMMON));

            GameObject multi = Projectile<ProjectileAttack>("Multorb", "Hits each peg twice; the pegs it hits grow 1 stronger.", 1f, 2f);
            multi.AddComponent<Multihit>();
            multi.AddComponent<PachinkoBuff>();
            catalog.Add(For(multi, Class.Balladin, PachinkoBall.OrbRarity.RARE));

            GameObject mirror = Projectile<ProjectileAttack>("Mirrorb", "On each reload it becomes a copy of another orb of the deck.", 2f, 3f);
            mirror.AddComponent<CopyOrbOnReload>();
            catalog.Add(For(mirror, Class.Roundrel, PachinkoBall.OrbRarity.RARE));

            var all = new List<GameObject>(AvailableOrbs.AvailableOrbs);
            all.AddRange(catalog);
            ClassOrbs = ScriptableObject.CreateInstance<OrbPool>();
            ClassOrbs.name = "ClassOrbs";
            ClassOrbs.AvailableOrbs = all.ToArray();
            // The deck manager's pools come from this pool; the main menu's falling orbs keep
            // the shared one. The first class's pools are as before.
            DeckManager.OrbPool = ClassOrbs;
            DeckManager.SetupClassOrbPools(Class.Peglin);
        }

        /// <summary>A projectile orb of the attack kind T, with its shot and crit shot.</summary>
        private static GameObject Projectile<T>(string name, string description, float damage, float crit) where T : ProjectileAttack
        {
            GameObject orb = BallOrb<T>(name, name.ToLowerInvariant(), name, description, 1, damage, crit, PachinkoBall.OrbRarity.NOT_PRESENT);
            T attack = orb.GetComponent<T>();
            attack.Set("_shotPrefab", ShotPrefab(name + "Shot"));
            attack.Set("_criticalShotPrefab", ShotPrefab(name + "CritShot"));
            return orb;
        }

        private static GameObject ShotOf(GameObject orb, string field)
        {
            return (GameObject)typeof(ProjectileAttack).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(orb.GetComponent<ProjectileAttack>());
        }

        /// <summary>A targeted orb: its spell lands on the target (the crit spell on a crit).</summary>
        private static GameObject Targeted(string name, string description, float damage, float crit, GameObject spell, GameObject critSpell)
        {
            GameObject orb = BallOrb<TargetedAttack>(name, name.ToLowerInvariant(), name, description, 1, damage, crit, PachinkoBall.OrbRarity.NOT_PRESENT);
            orb.GetComponent<TargetedAttack>().Set("_thunderPrefab", spell);
            orb.GetComponent<TargetedAttack>().Set("_criticalThunderPrefab", critSpell);
            return orb;
        }

        /// <summary>The class whose pools hold the orb, at that rarity.</summary>
        private static GameObject For(GameObject orb, Class cl, PachinkoBall.OrbRarity rarity)
        {
            ClassOrbRarityOverride rarityOverride = orb.AddComponent<ClassOrbRarityOverride>();
            rarityOverride._class = cl;
            rarityOverride.orbRarityOverride = rarity;
            return orb;
        }

        /// <summary>
        /// The spear spell: saved inactive, so it wakes once, when the attack places it. It throws
        /// the lob; at the lob's highest point (its clip's event) the spell's own animator starts,
        /// and its clip lands the strike and ends the spell.
        /// </summary>
        private static GameObject BallanxSpell(string name)
        {
            GameObject lob = GameObject.CreateAsset(name + "Lob");
            lob.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            lob.AddComponent<BallanxLob>().maxPointReached = new UnityEvent();
            lob.AddComponent<DestroyGameObject>();
            RuntimeAnimatorController lobClips = new RuntimeAnimatorController();
            lobClips.AddState("lob", new AnimationClip
            {
                length = 0.6f,
                events = new[]
                {
                    new AnimationEvent { time = 0.3f, functionName = "OnMaxPointReached" },
                    new AnimationEvent { time = 0.6f, functionName = "DestroyThisObject" },
                },
            });
            lob.AddComponent<Animator>().runtimeAnimatorController = lobClips;

            GameObject spell = GameObject.CreateAsset(name);
            spell.SetActive(false);
            spell.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            RuntimeAnimatorController spears = new RuntimeAnimatorController();
            spears.AddState("spears", new AnimationClip
            {
                length = 0.5f,
                events = new[]
                {
                    new AnimationEvent { time = 0.2f, functionName = "SpellHit" },
                    new AnimationEvent { time = 0.5f, functionName = "SpellEnded" },
                },
            });
            Animator animator = spell.AddComponent<Animator>();
            animator.runtimeAnimatorController = spears;
            animator.enabled = false;
            spell.AddComponent<BallanxSpellBehavior>().ballanxLobPrefab = lob;
            return spell;
        }

        /// <summary>A strike (saved inactive: it wakes once) that opens a portal, gone at the end of its clip.</summary>
        private static GameObject OfferingSpell(string name)
        {
            GameObject portal = GameObject.CreateAsset(name + "Portal");
            portal.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            portal.AddComponent<DestroyGameObject>();
            RuntimeAnimatorController open = new RuntimeAnimatorController();
            open.AddState("open", new AnimationClip
            {
                length = 0.6f,
                events = new[] { new AnimationEvent { time = 0.6f, functionName = "DestroyThisObject" } },
            });
            portal.AddComponent<Animator>().runtimeAnimatorController = open;

            GameObject spell = SpellPrefab(name);
            spell.SetActive(false);
            spell.AddComponent<OfferingPortalAnimation>().offeringPortalPrefab = portal;
            return spell;
        }
    }
}
