// Stand-in for the Dialogue System's response menu (PixelCrushers.DialogueSystem.StandardUIMenuPanel):
// a button for each response on offer, the first text under it showing the response, the buttons past
// the responses hidden; a button's click chooses its response, as "choose N" does.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class StandardUIMenuPanel : MonoBehaviour
    {
        public MonoBehaviour[] buttons;

        private string _shown = "";

        private void Update()
        {
            List<string> responses = DialogueManager.isConversationActive ? DialogueManager.CurrentResponses : new List<string>();
            string shown = string.Join("\n", responses);
            if (shown == _shown) return;
            _shown = shown;
            for (int i = 0; i < buttons.Length; i++)
            {
                if (i < responses.Count) buttons[i].GetComponentInChildren<TMP_Text>(true).text = responses[i];
                buttons[i].gameObject.SetActive(i < responses.Count);
            }
        }

        public void Choose(int n)
        {
            if (n <= DialogueManager.CurrentResponses.Count) DialogueManager.Choose(n);
        }
    }
}
