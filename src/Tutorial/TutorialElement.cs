/*
 * Marks a game object as having a tutorial. TutorialText returns the tutorial's pages as localized
 * strings, looked up again on each read. TutorialManager uses prefSaveKey as the PlayerPrefs key
 * that records the tutorial as seen.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Tutorial
{
    public class TutorialElement : MonoBehaviour
    {
        /// <summary>
        /// Lets Unity load values serialized under the old field name into this field.
        /// </summary>
        [FormerlySerializedAs("Name")]
        public string prefSaveKey;

        [FormerlySerializedAs("TutorialText")]
        [SerializeField] private string[] _tutorialTextLocKey;

        public string[] TutorialText
        {
            get
            {
                const bool allowLocalizedParameters = true;
                const int maxRecursion = 0;
                const bool applyStylingTags = true;
                const bool forceLocalize = false;

                // Holds one translated string per key, in key order. An empty key array gives an
                // empty result.
                List<string> toReturn = new();

                foreach (string localizeKey in _tutorialTextLocKey)
                {
                    // Every key is looked up under the "Tutorial/" category.
                    string result = LocalizationManager.GetTranslation(
                        "Tutorial/" + localizeKey,
                        allowLocalizedParameters,
                        maxRecursion,
                        applyStylingTags,
                        forceLocalize
                    );

                    toReturn.Add(result);
                }

                return toReturn.ToArray();
            }
        }
        [Tooltip("Readonly, this is populated from the loc text onValidate")]
        [TextArea]
        public string textFromLoc;
    }
}
