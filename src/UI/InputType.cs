/*
 * Input device kinds; None is zero, so default(InputType) means None.
 */
namespace UI
{
    public enum InputType
    {
        None = 0,
        Controller,
        Mouse,
        Keyboard,
        Touch
    }
}
