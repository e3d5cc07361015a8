/// <summary>
/// A focused widget that handles the gamepad's direction itself (a slider moves, a selector steps)
/// instead of letting the focus move on.
/// </summary>
public interface IGamepadNavigate
{
	void OnGamepadNavigate(EFocusGroupDirection dir);
}
