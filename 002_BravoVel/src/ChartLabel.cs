/*
 * Shows a whole-number percentage next to a chart icon.
 */
using UnityEngine;

public class ChartLabel : MonoBehaviour
{
	public UISprite icon;
	public UILabel percent;

	public void SetPercent(int p)
	{
        // A value of 0 is treated as less than one percent rather than none.
        if (p == 0)
        {
            percent.text = "<1%";
            return;
        }

		percent.text = p.ToString() + "%";
	}
}
