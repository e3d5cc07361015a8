/*
 * A PieChart variant that builds slices the same way but puts every label at one radius and skips
 * missing labels. It also keeps a second renderer, CloneTarget, in step with one chosen segment,
 * and places two small player labels along the Zombie slice. When the Infected share is empty, it
 * chooses between the big and small player labels.
 */
using UnityEngine;

public class PieChartMP : PieChart {
	public Renderer CloneSource;
	public Renderer CloneTarget;
	public ChartLabel P1InfectedBig;
	public ChartLabel P2InfectedBig;
	public ChartLabel DeadBig;
	public ChartLabel P1InfectedSmall;
	public ChartLabel P2InfectedSmall;
	public ChartLabel DeadSmall;

	public float inDist = 160.0f;
	public float outDist = 240.0f;

	public float p1Killed = 0.0f;
	public float p2Killed = 0.0f;

	private const float minPercent = 0.05f;

	public override void SetFactors(float[] factors)
	{
		float[] factorToPercents = new float[factors.Length];
		
		int length = (factors.Length < ChartSegments.Count)? factors.Length : ChartSegments.Count;
		
		float total = 0;
		
		for(int i = 0; i < length; i++) {
			total += factors[i];
			
		}
		
		// As in the base class, an all-zero input makes the first category fill the circle.
		if(total == 0) {
			factors[0] = 1;
			total = 1;
		}
		
		float factorSum = 0.0f;
		
		for(int i = 0; i < length; i++) {
			if(factors[i] > 0.0f) {
				factorToPercents[i] = (float)factors[i] / (float)total;
				factors[i] = factorToPercents[i];
				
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
		
		float eachF = 2.0f * Mathf.PI * (1.0f / factorSum);
		
		// Unlike the base class, all labels share this one radius.
		float currentDistance = Distance;
		
		for(int i = 0; i < ChartSegments.Count; i++) {
			Renderer r = ChartSegments[i];
			
			if(i < length) {
				if(factors[i] > 0.0f) {
					step = factors[i] * eachF;
					
					max = min + step;
					mid = (min + max) * 0.5f;

					if(factorToPercents[i] > minPercent) {
						if(ChartLabels[i] != null) {
							ChartLabels[i].transform.localPosition = new Vector3(Mathf.Sin(mid) * currentDistance,
							                                                     Mathf.Cos(mid) * currentDistance,
							                                                     ZOffset);

							// Along the Zombie slice's middle angle, the P2 small label sits at
							// inDist and the P1 small label at outDist from the centre.
							if(i == (int)CConstants.PopStat.Zombie) {
								P2InfectedSmall.transform.localPosition = new Vector3(Mathf.Sin(mid) * inDist,
								                                                     Mathf.Cos(mid) * inDist,
								                                                     ZOffset);
								
								P1InfectedSmall.transform.localPosition = new Vector3(Mathf.Sin(mid) * outDist,
								                                                     Mathf.Cos(mid) * outDist,
								                                                     ZOffset);
							}

							float numPer = factorToPercents[i];

							// Dead and Infected2 labels include the Zombie share: a share of 0.3
							// plus a Zombie share of 0.1 reads 40.
							if(i == (int)CConstants.PopStat.Dead || i == (int)CConstants.PopStat.Infected2) {
								numPer += factorToPercents[(int)CConstants.PopStat.Zombie];
							}

							ChartLabels[i].SetPercent(Mathf.RoundToInt(numPer * 100.0f));
							ChartLabels[i].gameObject.SetActive(true);
						}
					}else{
						if(ChartLabels[i] != null) ChartLabels[i].gameObject.SetActive(false);
					}

					r.material.SetFloat("_MinAngle", min);
					r.material.SetFloat("_MaxAngle", max);
					
					r.gameObject.SetActive(true);
					
					// CloneTarget copies the matching segment's angles and visibility.
					if(CloneSource == r) {
						CloneTarget.material.SetFloat("_MinAngle", min);
						CloneTarget.material.SetFloat("_MaxAngle", max);
						
						CloneTarget.gameObject.SetActive(true);
					}
					
					min += step;
				}else{
					if(ChartLabels[i] != null) {
						ChartLabels[i].gameObject.SetActive(false);
						r.gameObject.SetActive(false);
					}

					if(CloneSource == r) {
						CloneTarget.gameObject.SetActive(false);
					}
				}
			}else{
				if(ChartLabels[i] != null) {
					ChartLabels[i].gameObject.SetActive(false);
					r.gameObject.SetActive(false);
				}

				if(CloneSource == r) {
					CloneTarget.gameObject.SetActive(false);
				}
			}

			// swapping the labels depending on whether we have both infected players
			if(factorToPercents[(int)CConstants.PopStat.Infected] > 0) {
				P1InfectedSmall.gameObject.SetActive(false);
				P2InfectedSmall.gameObject.SetActive(false);
				DeadSmall.gameObject.SetActive(false);
			}
			else {
				P1InfectedSmall.gameObject.SetActive(false);
				P2InfectedSmall.gameObject.SetActive(false);

				// When both shares exceed 5%, the small labels copy the big labels' position and
				// text. Each player's big label shows when its share is at least the other's,
				// otherwise its small one: Dead 0.3 and Infected2 0.6 keep P1Big and show P2Small.
				if(factorToPercents[(int)CConstants.PopStat.Dead] > minPercent && factorToPercents[(int)CConstants.PopStat.Infected2] > minPercent) {
					P1InfectedSmall.transform.localPosition = P1InfectedBig.transform.localPosition;
					P2InfectedSmall.transform.localPosition = P2InfectedBig.transform.localPosition;

					P1InfectedSmall.percent.text = P1InfectedBig.percent.text;
					P2InfectedSmall.percent.text = P2InfectedBig.percent.text;

					P1InfectedBig.gameObject.SetActive(factorToPercents[(int)CConstants.PopStat.Infected2] >= factorToPercents[(int)CConstants.PopStat.Dead]);
					P1InfectedSmall.gameObject.SetActive(factorToPercents[(int)CConstants.PopStat.Infected2] < factorToPercents[(int)CConstants.PopStat.Dead]);
					P2InfectedBig.gameObject.SetActive(factorToPercents[(int)CConstants.PopStat.Dead] >= factorToPercents[(int)CConstants.PopStat.Infected2]);
					P2InfectedSmall.gameObject.SetActive(factorToPercents[(int)CConstants.PopStat.Dead] < factorToPercents[(int)CConstants.PopStat.Infected2]);
				}
			}
			// DeadSmall is hidden whichever branch ran.
			DeadSmall.gameObject.SetActive(false);
		}
		// The kill values are divided by the same total as the slices (the raw sum, or 1 when it
		// was zero); each call divides whatever the fields hold at that time.
		p1Killed /= total;
		p2Killed /= total;
	}
}
