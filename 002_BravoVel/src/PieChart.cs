/*
 * Draws a pie chart of population shares. Each segment renderer's material gets start and end
 * angles in radians, and each segment's label is placed at the slice's middle angle with its
 * rounded percentage. SetSprites and SetMaterials assign icons and materials by population-stat
 * index, so ChartSegments and ChartLabels must use that same order.
 */
using UnityEngine;
using System.Collections.Generic;

public class PieChart : MonoBehaviour {
	public List<Renderer> ChartSegments = null;
	public List<ChartLabel> ChartLabels = null;
	public float minDegrees = 0.02f;

	public float Distance = 220.0f;
	public float Step = 50.0f;
	public float ZOffset = -51.0f;

	public virtual void SetSprites(string deadSprite, string healthySprite, string infectedSprite, string zombieSprite)
	{
		ChartLabels[(int)CConstants.PopStat.Dead].icon.spriteName = deadSprite;
		ChartLabels[(int)CConstants.PopStat.Healthy].icon.spriteName = healthySprite;
		ChartLabels[(int)CConstants.PopStat.Infected].icon.spriteName = infectedSprite;
		ChartLabels[(int)CConstants.PopStat.Zombie].icon.spriteName = zombieSprite;
	}

	public virtual void SetMaterials(Material deadMaterial, Material healthyMaterial, Material infectedMaterial, Material zombieMaterial)
	{
		ChartSegments[(int)CConstants.PopStat.Dead].material = deadMaterial;
		ChartSegments[(int)CConstants.PopStat.Healthy].material = healthyMaterial;
		ChartSegments[(int)CConstants.PopStat.Infected].material = infectedMaterial;
		ChartSegments[(int)CConstants.PopStat.Zombie].material = zombieMaterial;
	}
	
	/// <summary>
	/// Normalises factors in place, so the caller's array ends up holding shares rather than the
	/// values passed in.
	/// </summary>
	public virtual void SetFactors(float[] factors)
	{
		// Overwrites any Step value set in the inspector.
		Step = 15.0f;
		
		float[] factorToPercents = new float[factors.Length];
		
		// Only as many factors as there are segments are used; any segments beyond that are
		// hidden.
		int length = (factors.Length < ChartSegments.Count)? factors.Length : ChartSegments.Count;
		
		float total = 0;
		
		for(int i = 0; i < length; i++) {
			total += factors[i];
		}
		
		// With nothing to show, the first category fills the whole circle.
		if(total == 0) {
			factors[0] = 1.0f;
			total = 1.0f;
		}
		
		float factorSum = 0.0f;
		int factorThresholdCount = 0;
		
		for(int i = 0; i < length; i++) {
			if(factors[i] > 0.0f) {
				factorToPercents[i] = (float)factors[i] / (float)total;
				factors[i] = factorToPercents[i];
				
				// Tiny shares are raised to minDegrees, a fraction of the circle rather than
				// degrees, so their slice stays visible; the label still shows the true percent.
				if(factors[i] < minDegrees) {
					factors[i] = minDegrees;
				}
				
				factorSum += factors[i];
			}
		}
		
		float step = 0.0f;
		float min = 0.0f;
		float max = 0.0f;
		float mid = 0.0f;
		
		// Dividing by the raised sum keeps the slices filling exactly 2π: shares 0.01 and 0.99
		// become 0.02 and 0.99, summing to 1.01.
		float eachF = 2.0f * Mathf.PI * (1.0f / factorSum);
		
		float currentDistance = Distance;
		
		for(int i = 0; i < ChartSegments.Count; i++) {
			Renderer r = ChartSegments[i];
			
			if(i < length) {
				if(factors[i] > 0.0f) {
					step = factors[i] * eachF;
					
					max = min + step;
					mid = (min + max) * 0.5f;

					// From the second slice under 10% onward, each label moves Step nearer the
					// centre, cumulatively, so successive small slices get shrinking radii.
					if(factors[i] < 0.1f) {
						factorThresholdCount++;

						if(factorThresholdCount > 1) {
							currentDistance -= Step;
						}
					}

					if(factorToPercents[i] > 0.05f) {
						// Sin for x and cos for y put angle 0 at the top, with angles growing
						// toward +x.
						ChartLabels[i].transform.localPosition = new Vector3(Mathf.Sin(mid) * currentDistance, Mathf.Cos(mid) * currentDistance, ZOffset);
						ChartLabels[i].SetPercent(Mathf.RoundToInt(factorToPercents[i] * 100.0f));
						
						ChartLabels[i].gameObject.SetActive(true);
					}else{
						ChartLabels[i].gameObject.SetActive(false);
					}

					r.material.SetFloat("_MinAngle", min);
					r.material.SetFloat("_MaxAngle", max);
					
					r.gameObject.SetActive(true);
					
					min += step;
				}else{
					ChartLabels[i].gameObject.SetActive(false);
					r.gameObject.SetActive(false);
				}
			}else{
				if(ChartLabels[i] != null) ChartLabels[i].gameObject.SetActive(false);
				if(r != null) r.gameObject.SetActive(false);
			}
		}
	}
}
