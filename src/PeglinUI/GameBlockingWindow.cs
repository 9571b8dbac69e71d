/*
 * Merges the static open flags of four windows into two queries: whether any of them is open now,
 * and whether any was open this frame.
 */
using Map.MinimapView;
using Scenarios;
using Tutorial;

namespace PeglinUI
{
    public static class GameBlockingWindow
    {
        public static bool windowOpen => InventoryViewController.isOpen || MapPreviewOpenClose.isOpen || TextScenarioInteractions.isOpen || TutorialWindow.isOpen;
        public static bool wasOpenThisFrame => InventoryViewController.wasOpenThisFrame || MapPreviewOpenClose.wasOpenThisFrame || TextScenarioInteractions.wasOpenThisFrame || TutorialWindow.wasOpenThisFrame;
    }
}
