// Stand-in for I2 Localization's parameters component (I2.Loc.LocalizationParamsManager): named
// values that fill {[NAME]} in translations; a global one (_IsGlobalManager) serves every translation.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public class LocalizationParamsManager : MonoBehaviour
    {
        public bool _IsGlobalManager;

        private readonly Dictionary<string, string> _params = new Dictionary<string, string>();

        /// <summary>Sets a parameter and re-localizes the Localize component on this GameObject.</summary>
        public void SetParameterValue(string paramName, string paramValue, bool localize = true)
        {
            _params[paramName] = paramValue;
            if (localize)
            {
                Localize target = GetComponent<Localize>();
                if (target != null) target.OnLocalize();
            }
        }

        internal string GetParameterValue(string paramName) => _params.TryGetValue(paramName, out string value) ? value : null;

        private void OnEnable()
        {
            if (_IsGlobalManager && !LocalizationManager.GlobalParamManagers.Contains(this))
                LocalizationManager.GlobalParamManagers.Add(this);
        }

        private void OnDisable() => LocalizationManager.GlobalParamManagers.Remove(this);
    }
}
