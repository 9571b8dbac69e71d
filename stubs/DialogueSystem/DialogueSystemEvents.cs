// Stand-in for the Dialogue System's event component and subtitle (PixelCrushers.DialogueSystem):
// DialogueSystemEvents.conversationEvents.onConversationLine is raised with each line shown.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    public class DialogueSystemEvents : MonoBehaviour
    {
        public ConversationEvents conversationEvents = new ConversationEvents();

        [Serializable]
        public class ConversationEvents
        {
            public SubtitleEvent onConversationLine = new SubtitleEvent();
        }
    }

    [Serializable]
    public class SubtitleEvent : UnityEvent<Subtitle> { }

    /// <summary>A line being shown: who says it and its text with variables filled in.</summary>
    public class Subtitle
    {
        public string speakerName;
        public FormattedText formattedText;

        public Subtitle(string speakerName, string text)
        {
            this.speakerName = speakerName;
            formattedText = new FormattedText(text);
        }
    }

    public class FormattedText
    {
        public string text;

        public FormattedText(string text) { this.text = text; }
    }
}
