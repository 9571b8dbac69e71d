/*
 * Keeps the HUD's gold, floor and cruciball text in step with currency and map events. Gold
 * changes that are not silent add to a running total, shown in a separate change text whose color
 * tweens from green or red to white. The total ends when a ball is destroyed, or when a removal's
 * color tween completes. Ending it slides the change text to the gold text and fades it out. The
 * gold text then counts up or down from the old resting value to the current amount. Opening the
 * map preview swaps the floor text for the map title.
 */
using I2.Loc;
using Currency;
using Map;
using Map.MinimapView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

namespace PeglinUI
{
    public class PlayerInfoUI : MonoBehaviour
    {
        [Header("Scene Refs")]
        public TextMeshProUGUI goldText;
        public TextMeshProUGUI floorText;
        public TextMeshProUGUI cruciballText;
        public TextMeshProUGUI mapTitleText;
        public TextMeshProUGUI goldChangeText;
        public GameObject mapTitle;
        [Header("Params")]
        public Color addGoldColor = Color.green;
        public Color removeGoldColor = Color.red;

        Tween goldChangeTween;
        /// <summary>
        /// Created once with auto-kill off, so it can be rewound and replayed for every later
        /// change. OnDisable kills it and sets it to null, so the next change builds a fresh one.
        /// </summary>
        Tween goldColorChangeTween;
        /// <summary>
        /// True while a total is building up; EndOfTurnGoldAdd clears it.
        /// </summary>
        bool goldChangeTriggered = false;
        /// <summary>
        /// Signed sum of all changes since the last EndOfTurnGoldAdd.
        /// </summary>
        int currentGoldChange;
        float goldChangeInitialPosY;
        RectTransform goldChangeRectTransform;

        void OnEnable()
        {
            goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
            CurrencyManager.OnGoldAdded += ChangeGoldTextAdd;
            CurrencyManager.OnGoldRemoved += ChangeGoldTextRemove;

            GetComponent<Canvas>().worldCamera = Camera.main;
            MapController.OnNodeSelectionEvent += ChangeFloorText;
            MapPreviewOpenClose.onMapPreviewToggled += ShowMapTitle;
            PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoBallDestroyed;


            //Gold text related stuff
            goldChangeRectTransform = goldChangeText.GetComponent<RectTransform>();
            // Saved on enable so EndOfTurnGoldAdd can return the change text to this height after
            // sliding it.
            goldChangeInitialPosY = goldChangeRectTransform.anchoredPosition.y;
        }

        void OnDisable()
        {
            CleanupGoldText();

            CurrencyManager.OnGoldAdded -= ChangeGoldTextAdd;
            CurrencyManager.OnGoldRemoved -= ChangeGoldTextRemove;
            MapController.OnNodeSelectionEvent -= ChangeFloorText;
            MapPreviewOpenClose.onMapPreviewToggled -= ShowMapTitle;            
            PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoBallDestroyed;

            goldColorChangeTween.Kill();
            goldColorChangeTween = null;


        }



        ////Gold-related methods
        void ChangeGoldTextAdd(int original, int amountChange, bool silent)
        {
            // Silent changes write the current amount at once and neither show nor add to the
            // change total.
            if (silent)
            {
                goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
            }
            else
            {
                // The add path starts a new total only when none is already building.
                if (!goldChangeTriggered)
                {
                    goldChangeTriggered = true;
                    goldChangeText.gameObject.SetActive(true);
                    currentGoldChange = 0;
                }
                DoGoldTextChange(amountChange, addGoldColor);
            }
        }

        void ChangeGoldTextRemove(int original, int amountChange, bool silent)
        {
            if (silent)
            {
                goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
            }
            else
            {
                // The remove path keys reset on whether the text is visible, not on
                // goldChangeTriggered as the add path does, but marks the total started for it.
                if (!goldChangeText.gameObject.activeInHierarchy)
                {
                    currentGoldChange = 0;
                    goldChangeText.gameObject.SetActive(true);
                }
                goldChangeTriggered = true;
                DoGoldTextChange(amountChange, removeGoldColor, true);
            }
        }

        void DoGoldTextChange(int amountChange, Color color, bool proceedToEnd = false)
        {
            // Example: +10 then -15 gives -5 and shows "-5", while a total of 0 shows "+0". The
            // color comes from the latest change, not from the sign of the total.
            currentGoldChange += amountChange;

            if (currentGoldChange >= 0)
            {
                goldChangeText.text = string.Format("+{0}", currentGoldChange);
            }
            else
            {
                goldChangeText.text = string.Format("{0}", currentGoldChange);
            }
            goldChangeText.color = color;

            //Color change is only set for amount changes 
            if (goldColorChangeTween == null)
            {
                // Tweens from the change color to white over one second, applying the start color
                // immediately. With auto-kill off, the tween survives to be reused.
                goldColorChangeTween = goldChangeText.DOColor(Color.white, 1).From(color, true, false).SetAutoKill(false);

                if (proceedToEnd)
                {
                    goldColorChangeTween.Play().onComplete += EndOfTurnGoldAdd;
                }
                else
                {
                    goldColorChangeTween.Play();

                }
            }
            else
            {
                if (goldColorChangeTween.IsPlaying())
                {
                    // Restart replays from the change color without touching onComplete, so an
                    // end-of-turn callback set earlier stays attached.
                    goldColorChangeTween.Restart(true);
                }
                else
                {
                    // A finished tween is rewound, and its onComplete is replaced. Only a replay
                    // started by a removal then ends the total when it finishes.
                    goldColorChangeTween.Rewind(true);
                    if (proceedToEnd)
                    {
                        goldColorChangeTween.Play().onComplete = EndOfTurnGoldAdd;
                    }
                    else
                    {
                        goldColorChangeTween.Play().onComplete = null;
                    }
                }
            }
        }

        /// <summary>
        /// Kills a running gold change tween and shows the current gold amount.
        /// </summary>
        void CleanupGoldText()
        {
            if (goldChangeTween != null)
            {
                if (goldChangeTween.active)
                {
                    goldChangeTween.Kill();
                    goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
                }
            }
        }

        ////End Gold-Related Methods

        void ChangeFloorText(string mapName, int floor, int cruciballLevel)
        {
            // The cruciball label is blank at level 0 or below.
            cruciballText.text = cruciballLevel > 0 ? $"{LocalizationManager.GetTranslation("Menu/play_cruciball")} {cruciballLevel}" : "";
            floorText.text = $"{mapName} - {LocalizationManager.GetTranslation("Menu/floor_label")} {floor}";
            mapTitleText.text = floorText.text;
        }

        void ShowMapTitle(bool open)
        {
            // Opening the map hides the floor and cruciball labels and shows the map title, which
            // shares the floor text.
            floorText.enabled = !open;
            cruciballText.enabled = !open;
            mapTitle.SetActive(open);
        }

        //Functions that are attached to delegate calls to do things like show gold changes
        void HandlePachinkoBallDestroyed(PachinkoBall pBall)
        {
            // Every ball destruction ends the total. With no change pending, the counter simply
            // runs from the current amount to itself.
            EndOfTurnGoldAdd();
        }

        void EndOfTurnGoldAdd()
        {
            //Move the text back up to resting height, fade out, then disable
            goldChangeRectTransform.DOMoveY(goldText.transform.position.y, 0.5f);
            // After the fade, the text is disabled and returned to its saved height with x set to
            // 0. Its alpha is then restored instantly through a zero-length tween, so the next
            // change is visible.
            goldChangeText.DOFade(0, 0.5f).onComplete = () => 
            {
                goldChangeText.gameObject.SetActive(false);
                goldChangeRectTransform.anchoredPosition = new Vector3(0, goldChangeInitialPosY);
                goldChangeText.DOFade(1, 0);
            };

            //Tween the amount from the old resting value to the new one
            int restingGoldValue = CurrencyManager.Instance.GoldAmount - currentGoldChange;
            // Example: gold is 120 after a +20 total, so the text counts from 100 to 120 over half
            // a second.
            goldText.DOCounter(restingGoldValue, CurrencyManager.Instance.GoldAmount, 0.5f);
            // Reset at once, before the fade ends, so a change arriving during the fade starts a
            // new total from 0.
            currentGoldChange = 0;
            goldChangeTriggered = false;
        }
    }
}
