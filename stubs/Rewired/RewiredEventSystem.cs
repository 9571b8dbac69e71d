// Stand-in for Rewired's UI integration (Rewired.Integration.UnityUI): the event system the scene's
// "InputSystem" object carries; selection and the rest are the engine's EventSystem, and the UI
// actions move and submit as Rewired's input module does with them.
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredEventSystem : EventSystem
    {
        /// <summary>
        /// Each frame, as the input module: a push of UIHorizontal or UIVertical ("+" right or up,
        /// "-" left or down) moves the selection one step, and UISubmit submits to it.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (current != this) return;
            Player player = ReInput.players.GetPlayer(0);
            if (player.GetButtonDown("UIHorizontal") || player.GetButtonDown("UIHorizontal+")) HostEvents.Move(MoveDirection.Right);
            else if (player.GetButtonDown("UIHorizontal-")) HostEvents.Move(MoveDirection.Left);
            else if (player.GetButtonDown("UIVertical") || player.GetButtonDown("UIVertical+")) HostEvents.Move(MoveDirection.Up);
            else if (player.GetButtonDown("UIVertical-")) HostEvents.Move(MoveDirection.Down);
            if (player.GetButtonDown("UISubmit")) HostEvents.Submit();
        }
    }
}
