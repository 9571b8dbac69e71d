/*
 * Reward that grants an orb prefab. The constructor caches the orb's PachinkoBall and Attack, and
 * the sprite, colour and scale getters read from them for display. Grant adds the orb to the deck
 * through DeckManager, and the tooltip methods show or hide the shared orb tooltip.
 */
using System;
using Battle.Attacks;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Peglin.PegMinigame
{
    public class OrbReward : Reward
    {
        private GameObject _orb;
        private PachinkoBall _pb;
        private DeckManager _deckManager;
        private Attack _attack;

        public GameObject Orb
        {
            get
            {
                return _orb;
            }
            // Replacing the orb changes what Grant adds and where the scale is measured, but the
            // cached PachinkoBall and Attack still belong to the constructor's orb.
            set
            {
                _orb = value;
            }
        }
        
        public OrbReward(GameObject orb, DeckManager deckManager)
        {
            _orb = orb;
            _deckManager = deckManager;
            _pb = _orb.GetComponent<PachinkoBall>();
            var attack = _pb.GetComponent<Attack>();
            // Called once here; the tooltip later shows this same cached Attack.
            attack.UpdateBattleParameters();
            _attack = attack;
            if(_pb == null)
            {
                Debug.LogError("Received GameObject with no PachinkoBall script!");
            }
        }

        public override Sprite GetSprite()
        {
            return _pb.sprite;
        }

        public override void Grant()
        {
            _deckManager.AddOrbToDeck(_orb);
        }

        public override Color GetSpriteColor()
        {
            return _pb.color;
        }

        public override Vector3 GetSpriteLocalScale()
        {
            return _orb.GetComponentInChildren<SpriteRenderer>().transform.localScale;
        }

        public override void DrawTooltip(Canvas canvas, Vector3 position)
        {
            TooltipManager.Instance.ShowTooltipOrb(_attack, position, new Vector3(0, 1), true);
        }

        public override void DisableTooltip()
        {
            TooltipManager.Instance.HideTooltip();
        }
    }
}
