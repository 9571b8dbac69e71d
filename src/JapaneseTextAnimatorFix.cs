using System.Text.RegularExpressions;
using Febucci.UI;
using I2.Loc;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// I know the need for this is unfortunate, but this fixes an issue with Peglin JP's Localiziation where instead of replacing text with "{time}" it's putting in hard numbers
/// This is a messy workaround, but I don't know another solution
/// </summary>
public class JapaneseTextAnimatorFix : MonoBehaviour
{
    public DialogueSystemEvents dialogueSystemEvents;

    private TextAnimator _textAnimator;
    private TMP_Text _textField;
    /// <summary>
    /// Non-greedy match of one angle-bracket tag, newlines included. For example,
    /// "&lt;wave&gt;abc&lt;/wave&gt;" becomes "abc".
    /// </summary>
    private const string tagPattern = "<(.|\\n)*?>";
    
    private void Start()
    {
        // For other languages the component turns itself off. That also runs OnDisable, which
        // removes the listener OnEnable already added, since OnEnable runs before Start.
        if (LocalizationManager.CurrentLanguageCode != "ja")
        {
            enabled = false;
            return;
        }

        _textAnimator = GetComponent<TextAnimator>();
        _textField = GetComponent<TMP_Text>();

        // Disable the animator components permanently, because we won't need any effects
        GetComponent<TextAnimatorPlayer>().enabled = false;
        _textAnimator.enabled = false;

        _textField.renderMode = TextRenderFlags.Render;

        // Cleans the text already in the field, which was set before this component started.
        RemoveTags(_textField.text);
    }

    //every time the animator updates the dialogue, run this script to remove the tags
    private void OnEnable()
    {
        dialogueSystemEvents.conversationEvents.onConversationLine.AddListener(CheckTagRemoval);
    }

    private void OnDisable()
    {
        dialogueSystemEvents.conversationEvents.onConversationLine.RemoveListener(CheckTagRemoval);
    }

    private void CheckTagRemoval(Subtitle subtitle)
    {
        // Each line replaces the whole field with the subtitle's formatted text, with every tag
        // stripped.
        RemoveTags(subtitle.formattedText.text);
    }

    private void RemoveTags(string newString)
    {
        _textField.text = Regex.Replace(newString, tagPattern, string.Empty);
    }
}
