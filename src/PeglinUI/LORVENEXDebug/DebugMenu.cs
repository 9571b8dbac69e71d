/*
 * Holds inspector references for a debug panel of buttons, toggles, dropdowns and pools, along
 * with a static StepThroughPrediction flag. Its object deactivates itself in OnEnable, so it turns
 * back off whenever it is enabled.
 */
using Battle;
using Battle.Enemies;
using Relics;
using Rewired;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace PeglinUI.LORVENEXDebug
{
    public class DebugMenu : MonoBehaviour
    {
        private readonly int FOREST_SCENE_INDEX = 3; 
        private readonly int CASTLE_SCENE_INDEX = 5; 
        private readonly int MINES_SCENE_INDEX = 7;

        public Button SkipBattleButton;
        
        public Toggle SkipToMapToggle;
        
        public Toggle PauseImmediatelyToggle;
        
        public TMP_Dropdown MapDropdown;
        
        public GameObject RootPanel;

        public TMP_Dropdown StatusEffectDropdown;
        
        public TMP_InputField Intensity;
        
        public TMP_Dropdown ClassToUnlock;
        
        public TMP_Dropdown CruciballClassToUnlock;
        
        public TMP_Dropdown CruciballLevelToUnlock;
        
        public OrbPool orbPool;
        
        public RelicSet globalRelics;
        
        public static bool StepThroughPrediction;
        
        private void OnEnable()
        {
            // This runs on every enable, so the panel cannot stay active through this path.
            gameObject.SetActive(false);
        }
    }
}
