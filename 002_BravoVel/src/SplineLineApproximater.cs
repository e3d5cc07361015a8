/*
 * Draws a line or an arc between two points by placing a three-node spline and sampling it into a
 * LineRenderer. Start caches the components and deactivates the object; StartCurve or StartLine
 * positions the nodes, and SetupLine samples them, tiles the texture by distance and reactivates
 * the object.
 */
using UnityEngine;

public class SplineLineApproximater : MonoBehaviour
{
	public float nodeDistance = 1f;

	public float arrowSize = 1f;

	public float arcHeight = 2f;

	internal Color currentColor;

	private LineRenderer lineRenderer;

	private Spline spline;

	private void Start()
	{
		lineRenderer = base.GetComponent<LineRenderer>();
		spline = base.GetComponent<Spline>();
		base.gameObject.SetActive(false);
	}

	public void StartCurve(Vector3 from, Vector3 to, Color lineColor)
	{
		float distance = Vector3.Distance(from, to);
		spline.SegmentNodes[0].transform.position = from;
		spline.SegmentNodes[2].transform.position = to;
		// The middle node is pushed along negative z by a tenth of the distance, clamped between
		// 0.2 and arcHeight. For example, a distance of 10 gives 1, and 40 gives 4, clamped to 2.
		spline.SegmentNodes[1].transform.position = (from + to) * 0.5f + Vector3.back * Mathf.Clamp(distance * 0.1f, 0.2f, arcHeight);
		SetupLine(distance, lineColor);
	}

	public void StartLine(Vector3 from, Vector3 to, Color lineColor)
	{
		float distance = Vector3.Distance(from, to);
		spline.SegmentNodes[0].transform.position = from;
		spline.SegmentNodes[2].transform.position = to;
		// The middle node at the midpoint keeps the path straight.
		spline.SegmentNodes[1].transform.position = (from + to) * 0.5f;
		SetupLine(distance, lineColor);
	}

	private void SetupLine(float dist, Color lineColor)
	{
		// Sample count is spline length over nodeDistance, clamped to 2 to 100 and rounded up. For
		// example, length 7.5 with spacing 1 gives 8 points with a step of 1/7.
		int num = Mathf.CeilToInt(Mathf.Clamp(spline.Length / nodeDistance, 2f, 100f));
		float num2 = 1f / (float)(num - 1);
		float num3 = 0f;
		currentColor = lineColor;
		lineRenderer.startColor = lineColor;
		lineRenderer.endColor = lineColor;
		lineRenderer.positionCount = num;
		for (int i = 0; i < num; i++)
		{
			lineRenderer.SetPosition(i, spline.GetPositionOnSpline(num3));
			num3 += num2;
		}
		Vector2 mainTextureScale = lineRenderer.material.mainTextureScale;
		// Texture repeats once per arrowSize of straight-line distance, truncated, so a distance
		// of 5.6 with size 1 tiles 5 times.
		mainTextureScale.x = (int)(dist / arrowSize);
		lineRenderer.material.mainTextureScale = mainTextureScale;
		base.gameObject.SetActive(true);
	}

	public void UpdateColour(Color c)
	{
		currentColor = c;
		lineRenderer.startColor = c;
		lineRenderer.endColor = c;
	}

	public void SetLineType(EHudMode mode)
	{
		switch (mode)
		{
		// Modes not listed keep the current arcHeight.
		case EHudMode.Neurax:
			arcHeight = 2f;
			break;
		case EHudMode.SendHorde:
		case EHudMode.UseEvent:
		case EHudMode.Dead:
			arcHeight = 0.25f;
			break;
		}
	}
}
