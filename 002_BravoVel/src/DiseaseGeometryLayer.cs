/*
 * Fades a group of renderers in and out by writing alpha to the shader property _AlphaOutput, and
 * sets main and rim colours on the non-excluded ones. Show and Hide only set a direction; Update
 * then moves alpha at one unit per second and deactivates the object once a fade-out reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class DiseaseGeometryLayer : MonoBehaviour
{
	private Renderer[] renderers;
	public List<Renderer> excludeRenderers = new List<Renderer>();
	private List<Renderer> colorRenderers = new List<Renderer>();
	private int direction = 0;
	private float alpha = 0f;

	private void Awake()
	{
		renderers = GetComponentsInChildren<Renderer>();
		for(int i=0;i<renderers.Length;i++)
		{
			if(!excludeRenderers.Contains(renderers[i]))
			{
				// Excluded renderers still fade but never receive colours.
				colorRenderers.Add(renderers[i]);
			}
			// Every layer starts fully transparent, matching alpha 0.
			renderers[i].material.SetFloat("_AlphaOutput",0f);
		}
	}
	
	public void Show()
	{
		// Activating first lets Update run the fade-in.
		gameObject.SetActive(true);
		if(alpha < 1f)
		{
			direction = 1;
		}
	}
	
	public void Hide()
	{
		if(alpha > 0f)
		{
			direction = -1;
		}
		else
		{
			// Already invisible, so it deactivates without a fade.
			gameObject.SetActive(false);
		}
	}

	public void HideNow()
	{
		if(renderers != null)
		{
			for(int i=0;i<renderers.Length;i++)
			{
				if(renderers[i])
				{
					renderers[i].material.SetFloat("_AlphaOutput",0f);
				}
			}
		}
		// Skips the fade; alpha is reset, so a later Show fades in from hidden.
		alpha = 0f;
		gameObject.SetActive(false);
	}
	
	public void SetColors(Color c, Color rim)
	{
		for(int i=0;i < colorRenderers.Count;i++)
		{
			colorRenderers[i].material.SetColor("_Color",c);	
			colorRenderers[i].material.SetColor("_RimColor",rim);	
		}
	}
			
	void Update()
	{
		if(direction != 0)
		{
			// A full fade takes one second.
			alpha += direction * Time.deltaTime;

			if(direction > 0 && alpha >= 1f)
			{
				direction = 0;
				alpha = 1f;
			}
			
			if(direction < 0 && alpha <= 0f)
			{
				direction = 0;
				alpha = 0f;
				gameObject.SetActive(false);
			}

			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[i].material.SetFloat("_AlphaOutput", alpha);
			}
		}
	}
}
