// Stand-in for Rewired's UI integration (Rewired.Integration.UnityUI): the event system the scene's
// "InputSystem" object carries; selection and the rest are the engine's EventSystem.
namespace Rewired.Integration.UnityUI
{
    public class RewiredEventSystem : UnityEngine.EventSystems.EventSystem
    {
    }
}
