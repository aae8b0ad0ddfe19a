/// <summary>
/// An input source offering every IInput query plus a parameterless update method.
/// </summary>
public interface IInputDevice : IInput
{
    void update();
}
