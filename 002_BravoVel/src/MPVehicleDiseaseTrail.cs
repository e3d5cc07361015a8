/*
 * Draws a fading line between two country views for a vehicle route while a disease is travelling
 * on it. Start resolves both views from country id strings unless SetupStraightLine already set
 * them, registers the trail with each view and samples the spline into the LineRenderer.
 * TrailUpdate decides visibility from the game state and starts a fade, and Update then steps
 * alpha each frame. colourSet is assigned whenever a fade-in begins, so Update always has a colour
 * by the time a fade flag is set.
 */
using UnityEngine;

public class MPVehicleDiseaseTrail : MonoBehaviour {

    public string source;
    public string destination;
    CountryView sourceView;
    CountryView destinationView;
    public Vehicle.EVehicleType type;

    public GameObject rendered;
    public LineRenderer lineRenderer;
    public Spline spline;
    bool straightLine = false;
    float straightLineDistance = 0f;

    /// <summary>
    /// Fade-in rate in alpha per second: 0 to 1 takes 5 seconds. Fade-out uses Time.deltaTime
    /// directly, so it takes 1 second.
    /// </summary>
    const float FADE_SPEED= 0.2f;

    bool visible = false;
    float alpha;

    bool fadingIn = false;
    bool fadingOut = false;
    DiseaseColourSet colourSet;

    /// <summary>
    /// Only airplanes get a straight trail; it records the distance between the current spline
    /// nodes, then moves both nodes onto the two countries' airport positions. Because the views
    /// are set here, Start skips its id lookups.
    /// </summary>
    public void SetupStraightLine(Country source, Country destination, Vehicle.EVehicleType type)
    {
        if (type == Vehicle.EVehicleType.Airplane)
        {
            this.source = source.id;
            this.destination = destination.id;
            Vector3 difference = spline.SplineNodes[1].Position - spline.SplineNodes[0].Position;
            straightLine = true;
            straightLineDistance = difference.magnitude;
            sourceView = CInterfaceManager.instance.GetCountryView(source.id);
            destinationView = CInterfaceManager.instance.GetCountryView(destination.id);
            // Places the trail at the source airport offset by half the node difference measured
            // before the nodes are moved.
            transform.position = sourceView.mpAirport.transform.position + difference / 2;
            spline.SplineNodes[0].Position = sourceView.mpAirport.transform.position;
            spline.SplineNodes[1].Position = destinationView.mpAirport.transform.position;

            Initialise();
        }
        else
        {
            Debug.LogError("Cannot set up a straight line disease trail for non-aircraft.");
        }
    }

    void Start()
    {
        // Unity objects convert to false when unassigned or destroyed, so this fires only when
        // SetupStraightLine did not supply a view.
        if (!sourceView)
        {
            sourceView = CInterfaceManager.instance.GetCountryView(source);
        }

        if (!sourceView)
        {
            Debug.LogError("Could not find source: '" + source + "'");
        }
        else
            sourceView.mpVehicleDiseaseTrails.Add(this);

        if (!destinationView)
        {
            destinationView = CInterfaceManager.instance.GetCountryView(destination);
        }

        if (!destinationView)
        {
            Debug.LogError("Could not find destination: '" + destination + "'");
        }
        else
            destinationView.mpVehicleDiseaseTrails.Add(this);

        SetSplinePoints();
    }

    /// <summary>
    /// Resets the trail to hidden with no fade in progress.
    /// </summary>
    public void Initialise()
    {
        visible = false;
        rendered.SetActive(false);
        fadingIn = fadingOut = false;
    }

    void Update()
    {
        if(fadingIn)
        {
            alpha += Time.deltaTime * FADE_SPEED;
            if (alpha > 1f)
            {
                alpha = 1f;
                fadingIn = false;
            }
            Color c = colourSet.infectedColour;
            c.a = alpha;
            UpdateColour(c);
            
        }
        else if(fadingOut)
        {
            // Reaching zero ends the fade and deactivates the rendered object so an invisible line
            // is not drawn.
            alpha -= Time.deltaTime ;
            if(alpha < 0f)
            {
                alpha = 0f;
                fadingOut = false;
                rendered.SetActive(false);
            }
            Color c = colourSet.infectedColour;
            c.a = alpha;
            UpdateColour(c);
        }
    }

    void UpdateColour(Color c)
    {
        lineRenderer.startColor = c;
        lineRenderer.endColor = c;
    }

    void SetSplinePoints()
    {
        // One sample per 0.4 units of spline length, clamped to 2..100; for example a length of 10
        // gives 25 points, and t then steps by 1/24 from 0 to 1.
        int points = Mathf.CeilToInt(Mathf.Clamp(spline.Length / 0.4f, 2f, 100f));
        if (straightLine)
            points = 2;
        // points is at least 2, so the divisor is never zero.
        float step = 1f / (points-1);
        float currentT = 0f;
        lineRenderer.positionCount = points;
        for (int i = 0; i < points; ++i)
        {          
            lineRenderer.SetPosition(i, spline.GetPositionOnSpline(currentT));
            currentT += step;
        }

        Vector2 textureScale = lineRenderer.material.mainTextureScale;
        // Repeats the texture twice per sample (25 points gives 50); straight lines instead scale
        // by 8 per unit of node distance.
        textureScale.x = points * 2;

        if (straightLine)
            textureScale.x = straightLineDistance * 8f;
        lineRenderer.material.mainTextureScale = textureScale;

        gameObject.SetActive(true);
    }

    public void TrailUpdate()
    {
        MultiplayerGame game = CGameManager.game as MultiplayerGame;
        
        if(game)
        {
            // During a single-player continue or an active replay the trail is hidden immediately,
            // without fading.
            if (game.IsSPContinue || game.IsReplayActive)
            {
                if (alpha > 0f)
                {
                    alpha = 0f;
                    fadingOut = false;
                    fadingIn = false;
                    rendered.SetActive(false);
                }

                return;
            }

            if (destinationView && sourceView)
            {
                int playerID = 0;
                // Shows player index 1 when the local player's disease id is 0 and index 0 in
                // every other case, including when no local disease is set.
                if (CInterfaceManager.instance != null && CInterfaceManager.instance.localPlayerDisease != null && CInterfaceManager.instance.localPlayerDisease.id == 0)
                    playerID = 1;
                Country source = sourceView.GetCountry();
                Country dest =destinationView.GetCountry();

                bool shouldBeVisible = false;
                if(DiseaseTrailParticles.instance.HasDiseaseOnRoute(playerID, source, dest, type))
                {
                    // Requires both a disease on the route and dot visibility at either end.
                    shouldBeVisible = CGameManager.game.CanSeeDots(source) || CGameManager.game.CanSeeDots(dest);
                }
                

                // Acts only on a change, so repeated calls with the same result leave a running
                // fade untouched.
                if(visible != shouldBeVisible)
                {
                    visible = shouldBeVisible;
                    if(shouldBeVisible)
                    {
                        colourSet = CGameManager.game.GetColourSet(playerID);
                        fadingIn = true;
                        fadingOut = false;
                        Color c = colourSet.infectedColour;
                        // The line is made fully transparent before the object is activated, so it
                        // never shows a frame at full opacity.
                        c.a = 0f;
                        UpdateColour(c);
                        rendered.SetActive(true);
                    }
                    else
                    {
                        
                        fadingOut = true;
                    }
                }
            }
        }
    }

    
}
