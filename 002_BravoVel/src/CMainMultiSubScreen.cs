/*
 * Sub screen whose two overrides only call the CMainSubScreen base versions.
 */
using UnityEngine;

public class CMainMultiSubScreen : CMainSubScreen
{
	public override void Initialise()
	{
		base.Initialise();
	}

	protected override void Back()
	{
		base.Back();
	}
}
