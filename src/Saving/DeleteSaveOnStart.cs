using UnityEngine;

namespace Saving
{
    /// <summary>
    /// Requests a save deletion as soon as the holding object starts.
    /// </summary>
    public class DeleteSaveOnStart : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            SaveManager.RequestDelete();
        }
    }
}
