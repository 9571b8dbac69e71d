/*
 * On enable, clears the static load data and current node, then destroys the map controller's
 * object if one exists.
 */
using UnityEngine;

public class DestroyMapController : MonoBehaviour
{
    void OnEnable()
    {
        StaticGameData.dataToLoad = null;
        StaticGameData.currentNode = null;
        if(Map.MapController.instance != null)
            Destroy(Map.MapController.instance.gameObject);
    }
}
