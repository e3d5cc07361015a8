/// <summary>
/// Plain container of display and video options; size, window mode, anisotropic filtering and vsync
/// start at their type defaults, while the rest get explicit starting values.
/// </summary>
public class CVideoSettings
{
    public int windowWidth;
    public int windowHeight;
    public EWindowedType windowMode;
    public UnityEngine.AnisotropicFiltering anisotropicFiltering;
    public EVSync vSync;
    public EAntiAliasing msaaLevel = EAntiAliasing.AA_2;
    public ETargetFPS targetFps = ETargetFPS.FPS_30;
    public EState dynamicEffects = EState.On;
    public EState particleEffects = EState.On;
    public EState playVideo = EState.On;
}
