/*
 * Fills the character select info panel with the selected class's localized name, description,
 * relic name, relic description and relic icon. It refreshes whenever the character select
 * controller reports a new class.
 */
using TMPro;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.MainMenu
{
    public class UpdateCharacterInfo : MonoBehaviour
    {
        [Header("Scene Refs")]
        public TextMeshProUGUI classNameText;

        public TextMeshProUGUI classDescriptionText;
        public TextMeshProUGUI classRelicNameText;
        public TextMeshProUGUI classRelicDescriptonText;

        public Image classRelicIcon;

        public CharacterSelectController characterSelectController;

        private void OnEnable()
        {
            characterSelectController.OnSelectedClassChanged += UpdateInfo;
            // Filled immediately so the panel shows the current class before any change event
            // arrives.
            UpdateInfo(characterSelectController.currentlySelectedInstance);
        }

        private void OnDisable()
        {
            characterSelectController.OnSelectedClassChanged -= UpdateInfo;
        }

        private void UpdateInfo(SelectableCharacter character)
        {
            classNameText.text = LocalizationManager.GetTranslation(character.classNameLocKey);
            classDescriptionText.text = LocalizationManager.GetTranslation(character.classDescriptionLocKey);
            classRelicNameText.text = LocalizationManager.GetTranslation(character.classRelicNameLocKey);
            string relicDescription = LocalizationManager.GetTranslation(character.classRelicDescriptionLocKey);
            // The relic description alone gets parameter substitution applied after translation;
            // the other texts are used exactly as translated.
            LocalizationManager.ApplyLocalizationParams(ref relicDescription);
            classRelicDescriptonText.text = relicDescription;
            classRelicIcon.sprite = character.classRelicIcon;
        }
    }
}
