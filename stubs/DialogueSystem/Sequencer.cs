// Stand-in for the Dialogue System's sequencer messages (PixelCrushers.DialogueSystem.Sequencer):
// a conversation entry with "waitFor": NAME continues on the frame after Message(NAME) is sent.
namespace PixelCrushers.DialogueSystem
{
    public static class Sequencer
    {
        public static void Message(string message) => DialogueManager.QueueMessage(message);
    }
}
