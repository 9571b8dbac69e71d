/*
 * Two enums for world map rooms: their kind and their state.
 */
using UnityEngine;

namespace Worldmap
{
    public enum RoomType
    {
        /// <summary>
        /// NONE is zero, so it is the default RoomType.
        /// </summary>
        NONE,
        BATTLE,
        MINI_BOSS,
        TREASURE,
        STORE,
        SCENARIO,
        UNKNOWN,
        BOSS,
        PEG_MINIGAME
    }

    public enum RoomState
    {
        HIDDEN,
        TRAVERSED,
        PREVIOUS,
        NEXT,
        UPCOMING,
        FUTURE_CHILDREN,
        UNAVAILABLE
    }
}
