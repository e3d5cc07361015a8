/// <summary>
/// Frame rate limit; the value is the frames per second handed to Application.targetFrameRate.
/// </summary>
public enum ETargetFPS
{
	FPS_30 = 30,
	FPS_60 = 60,
	FPS_120 = 120
}
