/// <summary>
/// Multisampling level; the value is the sample count handed to QualitySettings.antiAliasing.
/// </summary>
public enum EAntiAliasing
{
	AA_0 = 0,
	AA_2 = 2,
	AA_4 = 4,
	AA_8 = 8
}
