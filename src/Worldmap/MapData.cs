using UnityEngine;

namespace Worldmap
{
    /// <summary>
    /// The content of a map node: which scene it loads and what that scene builds. The background
    /// and pegboard frame are assigned by the map controller when the node is picked or loaded.
    /// </summary>
    public abstract class MapData : ScriptableObject
    {
        public GameObject background;
        public GameObject pegboardFrame;
        /// <summary>
        /// Picks flagged this way stay in the map controller's pools, so they can come up again.
        /// </summary>
        public bool ignoreRemove = false;
        [SerializeField] private string _sceneOverride = "";
        [SerializeField] private AudioClip _musicOverride;

        public abstract Data.SceneType GetSceneType();

        public string GetSceneOverride()
        {
            return _sceneOverride;
        }

        public AudioClip GetMusicOverride()
        {
            return _musicOverride;
        }
    }

    /// <summary>
    /// The pool a node's map data came from; saved with the node. 0 means unset.
    /// </summary>
    public enum MapDataType
    {
        NONE,
        EASY_BATTLE,
        RANDOM_BATTLE,
        ELITE_BATTLE,
        RANDOM_SCENARIO,
        TREASURE,
        STORE,
        PEG_MINIGAME
    }
}
