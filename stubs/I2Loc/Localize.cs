// Stand-in for I2 Localization's Localize component (I2.Loc.Localize): puts its term's translation,
// with the parameters of the LocalizationParamsManagers on its GameObject, into the text of the
// text component beside it (any component with a public string "text" property).
using System;
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;

        public string Term
        {
            get => mTerm;
            set { mTerm = value; OnLocalize(); }
        }

        private void OnEnable() => OnLocalize();

        /// <summary>Writes the translation to the text component; a missing term leaves the text as it is.</summary>
        public void OnLocalize()
        {
            if (string.IsNullOrEmpty(mTerm)) return;
            string translation = LocalizationManager.GetTranslation(mTerm, applyParameters: true, localParametersRoot: gameObject);
            if (translation == null) return;
            foreach (Component component in GetComponents<Component>())
            {
                if (component == this) continue;
                PropertyInfo text = component.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                if (text != null && text.PropertyType == typeof(string) && text.CanWrite)
                {
                    text.SetValue(component, translation);
                    return;
                }
            }
        }
    }
}
