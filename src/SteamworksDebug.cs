/*
 * Logs the Steam persona name once at start when Steam is initialized.
 */
using Steamworks;
using UnityEngine;

public class SteamworksDebug : MonoBehaviour
{
    void Start()
    {
        if (SteamManager.Initialized)
        {
            Debug.Log(SteamFriends.GetPersonaName());
        }
    }

    void Update()
    {
        
    }
}
