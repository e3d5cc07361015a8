/*
 * Drives a layered 3D disease model from stat values: severity sets animation speeds, infectivity
 * decides how many layers are revealed, and lethality with creation progress blends the colours
 * pushed to every layer. Start collects the animations (minus exclusions), blend-shape renderers
 * and transform scalers under this object, zeroes the stats, then deactivates the object. The
 * palette in use is one of two colour sets, normal or outbreak, chosen by SetOutbreak and read by
 * UpdateColour. Cleanup returns values to zero and hides all layers but the first at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiseaseGeometry3D : MonoBehaviour
{
	public Disease.EDiseaseType type;
	public AnimationSpeed[] speeds;
	public DiseaseGeometryLayer[] layers;
	public Material[] backgroundMaterials;

	public Color backgroundColour;

	public bool useFrozenRenderPlane = false;

	/// <summary>
	/// Each palette is a two-entry array: index 0 is the main colour, index 1 the rim colour.
	/// </summary>
	public Color[] colorInactive = new Color[2] {Color.grey, Color.grey}; 
	public Color[] colorMin = new Color[2] { Color.black, Color.black};
	public Color[] colorMax = new Color[2] {Color.white, Color.white};

	public Color[] colorInactiveOutbreak = new Color[2] {Color.grey, Color.grey}; 
	public Color[] colorMinOutbreak = new Color[2] { Color.black, Color.black};
	public Color[] colorMaxOutbreak = new Color[2] {Color.white, Color.white};

	public Color[] colorInactiveCurrent = new Color[2] {Color.grey, Color.grey}; 
	public Color[] colorMinCurrent = new Color[2] { Color.black, Color.black};
	public Color[] colorMaxCurrent = new Color[2] {Color.white, Color.white};
	
	public float speedMin = 1.25f;
	public float speedMax = 2f;
	public float speedOffset = 0.5f;

	private Animation[] animations;
	public Animation[] excludeAnimations;
	
	public List<SkinnedMeshRenderer> morphTarget;
	public List<GeometryTransformScaler> boneScaler;
	private float morphFactor = 0f;
	public bool mbChangeOnUpdate = false;

	private float infectivityVal = 0f;
	private float severityVal = 0f;
	private float lethalityVal = 0f;
	private float progressVal = 0f;

	private bool wasOutbreak = false;

	void Start()
	{
		// Removing the excluded animations afterwards keeps PlayAnimation and its crossfades away
		// from them.
		animations = gameObject.GetComponentsInChildren<Animation>();

		List<Animation> anims = new List<Animation>(animations);
		for(int i=0;i<excludeAnimations.Length;i++)
		{
			anims.Remove(excludeAnimations[i]);
		}
		animations = anims.ToArray();

		// SetLethality runs UpdateColour before the Current palettes are assigned below, so that
		// first colouring uses the serialized Current arrays.
		SetSeverity(0f);
		SetInfectivity(0f);
		SetLethality(0f);

		// Any lists set in the inspector are discarded; FindScaler refills them from the
		// hierarchy.
		morphTarget = new List<SkinnedMeshRenderer>();
		boneScaler = new List<GeometryTransformScaler>();
		FindScaler(transform);

		gameObject.SetActive(false);

		colorInactiveCurrent = colorInactive;
		colorMinCurrent = colorMin;
		colorMaxCurrent = colorMax;
	}

	/// <summary>
	/// Walks the hierarchy depth-first, visiting children before the node itself, so deeper objects
	/// are added first.
	/// </summary>
	public void FindScaler(Transform tf) {
		int childCount = tf.childCount;
		if(childCount > 0) {
			for(int i = 0; i< childCount; i ++) {
				FindScaler(tf.GetChild(i));
			}
		}

		var meshrenderer = tf.GetComponent(typeof(SkinnedMeshRenderer)) as SkinnedMeshRenderer;
		// Only meshes with at least one blend shape qualify, because SetMeshMorph always drives
		// blend shape 0.
		if (meshrenderer != null && meshrenderer.sharedMesh.blendShapeCount > 0)
		{
			morphTarget.Add(meshrenderer);
		}

		var scaler = tf.GetComponent(typeof(GeometryTransformScaler)) as GeometryTransformScaler;
		if(scaler != null) {
			boneScaler.Add(scaler);
		}

		
	}

	public void PlayAnimation(string name)
	{
		for(int i=0;i<animations.Length;i++)
		{
			if(animations[i].gameObject.activeInHierarchy)
			{
				animations[i].CrossFade(name,0.5f,PlayMode.StopAll);
				animations[i].CrossFadeQueued("Idle",0.5f,QueueMode.CompleteOthers,PlayMode.StopAll);
			}
		}
	}

	public void ShowAllLayers()
	{
		for(int i=0;i<layers.Length;i++)
		{
			layers[i].Show();
		}
	}
	
	public void SetSeverity(float val)
	{
		severityVal = val;
		for(int i=0;i<speeds.Length;i++)
		{
			if(speeds[i])
			{
				// Speed range grows linearly: val 0 gives (0.5, 0.5), val 1 gives (1.25+0.5,
				// 2+0.5) = (1.75, 2.5) with the defaults.
				speeds[i].ChangeSpeed(val*speedMin+speedOffset,val*speedMax+speedOffset);
			}
		}
	}
	
	public void SetInfectivity(float val)
	{
		infectivityVal = val;
		// With 3 layers, val 0.3 gives floor(1.2)=1, so layers 0 and 1 show; val 1 gives
		// floor(4)=4, clamped to 2. Layer 0 is shown at any value.
		int show = Mathf.Clamp(Mathf.FloorToInt(val*(layers.Length+1)),0,layers.Length-1);
		
		for(int i=0;i<layers.Length;i++)
		{
			if(show >= i)
			{
				layers[i].Show();
			}
			else 
			{
				layers[i].Hide();
			}
		}
	}
	
	public void SetLethality(float val)
	{
		lethalityVal = val;
		UpdateColour();
	}

	
	public void SetMeshMorph(float f)
	{		
		// The factor is kept in 0..1 and scaled to the 0..100 blend-shape weight range below.
		morphFactor = Mathf.Clamp01(f);
		// When mbChangeOnUpdate is set, this only stores the factor and applies nothing.
		if(!mbChangeOnUpdate)
		{
			for (int i = 0; i < boneScaler.Count; i++) {
				boneScaler[i].SetFactor(morphFactor);
			}
		
			for(int i=0; i<morphTarget.Count;i++)
			{
				morphTarget[i].SetBlendShapeWeight(0,morphFactor * 100f);
			}
		}

	}

	public void SetDiseaseCreationProgress(float progress)
	{
		progressVal = progress;
		// Uses a fixed factor, giving blend weight 40.
		SetMeshMorph(0.4f);
		UpdateColour();
	}

	public void SetOutbreak(bool isOutbreak)
	{
		if (isOutbreak)
		{
			// Arrays are assigned by reference, so later edits to the source palette show through.
			colorInactiveCurrent = colorInactiveOutbreak;
			colorMinCurrent = colorMinOutbreak;
			colorMaxCurrent = colorMaxOutbreak;
		}
		else
		{
			colorInactiveCurrent = colorInactive;
			colorMinCurrent = colorMin;
			colorMaxCurrent = colorMax;
		}

		// Recolours only when the mode changes.
		if (wasOutbreak != isOutbreak)
		{
			UpdateColour();
		}
		wasOutbreak = isOutbreak;
	}

	private void UpdateColour()
	{
		// Lethality weighs ten times more: infectivity 1 and severity 1 give 0.4, while lethality
		// 0.5 alone reaches 1.
		float severityMult = Mathf.Clamp01(infectivityVal*0.2f + severityVal*0.2f+lethalityVal*2f);
		// Progress 0 yields the inactive colour; progress 1 yields the min-to-max colour picked by
		// severityMult.
		Color mainColor = Color.Lerp(colorInactiveCurrent[0],Color.Lerp(colorMinCurrent[0],colorMaxCurrent[0],severityMult),progressVal);
		Color rimColor = Color.Lerp(colorInactiveCurrent[1],Color.Lerp(colorMinCurrent[1],colorMaxCurrent[1],severityMult),progressVal);
		for(int i=0; i < layers.Length;i++)
		{
			layers[i].SetColors(mainColor,rimColor);
		}
	}

	public void Cleanup()
	{
		// Progress is reset before SetLethality recolours, so layers end on the inactive colours.
		progressVal = 0f;
		SetLethality(0f);
		SetSeverity(0f);
		SetInfectivity(0f);
		for(int i=1;i<layers.Length;i++) //ignore 'base' layer
		{
			layers[i].HideNow();
		}
	}
}
