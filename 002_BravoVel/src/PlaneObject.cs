/*
 * Flies one plane or helicopter from a source country to a destination country and hands it back
 * to the game when it lands. Initialise or InitialiseTargeted fixes the start and end points.
 * SetupPlane then picks scale and speed, tints the meshes and trails, derives the flight
 * parameters and runs one Update so the first frame is already placed. Each Update advances
 * mfFactor from 0 to 1 by game time and places the model on a raised arc, or on a
 * takeoff/cruise/landing profile for helicopters. The next running Update after arrival reports it
 * and calls Recycle, which hides the model and finishes two seconds later.
 */
using UnityEngine;
using System.Collections;

public class PlaneObject : VehicleObject
{
    public GameObject rotationObject;
    public GameObject scaleObject;

    public MeshRenderer[] meshRenderers;
    public ParticleSystem[] particleSystems;

    private Vector3? targetPosition;

    public GameObject shadow;

    public MeshRenderer[] rotorRenderers;

    private float mfRotation = 0f; // holding this member variable saves the cost of frequently deleting and allocating it
    private float mfArcScale = 0f; // used to increase scale of plane during arc
    private float mfArcFinish = 0f; // used to determine when plane should start arc scaling

    /// <summary>
    /// Peak height of the flight arc, subtracted from z; set in SetupPlane to a tenth of the flight
    /// distance clamped to 0.05–0.7.
    /// </summary>
    private float mfArcHeight = 0f;

    /// <summary>
    /// Lets the non-helicopter path write the full cruise scale only once per flight instead of
    /// every frame; cleared in SetupPlane.
    /// </summary>
    private bool hasSetMax = false;

    private static float mfRadTofDeg = (180.0f / Mathf.PI);
    /// <summary>
    /// Distance at each end of a plane's flight over which its scale ramps up on takeoff and down
    /// on landing; also fixes where landing begins through mfArcFinish.
    /// </summary>
    private static float mfArcLength = 0.6f;

    /// <summary>
    /// Base scales chosen per subtype in SetupPlane; ordinary planes instead get a random 0.8–1 per
    /// flight.
    /// </summary>
    private static float scaleCureVehicle = 1.2f; // vaccinators
    private static float scaleNeuraxVehicle = 1.5f; // neurax
    private static float scaleFortVehicle = 1.0f; // main fort
    private static float scaleMiniFortVehicle = 0.6f; // mini fort
    private static float scaleApeLabVehicle = 1.2f; // ape labs
    private static float scaleIntelVehicle = 1.2f; //intel
    private static float scaleResponseTeam = 1.0f;

    /// <summary>
    /// Each speed feeds mfFactorSpeed in SetupPlane, so a higher value shortens the flight time in
    /// proportion.
    /// </summary>
    private static float speedNormal = 142f;
    private static float speedCureVehicle = 60.0f; // vaccinator
    private static float speedNeuraxVehicle = 60.0f; // neurax
    private static float speedFortVehicle = 35.0f; // fort
    private static float speedApeLabVehicle = 35.0f; // ape labs
    private static float speedHelicopter = 30f; //pharmahelicopter
    private static float speedIntelVehicleEasy = 40f; //easy intel
    private static float speedIntelVehicle = 40.0f; //intel
    private static float speedResponseTeam = 30.0f; //DTRT Underfunded Team.

    private float speedModifier = speedNormal;
    private float baseScale = 1.0f;

    /// <summary>
    /// Both are reset to 0 in every SetupPlane and only the helicopter branch sets them, so nonzero
    /// values select the helicopter flight profile in Update.
    /// </summary>
    private float minimumTakeoffDistance = 0.0f;
    private float takeoffPercentage = 0.0f;

    /// <summary>
    /// Created on first need and reused to push rotor shader values to every rotor renderer without
    /// touching shared materials.
    /// </summary>
    private MaterialPropertyBlock rotorProperties;

    /// <summary>
    /// Starts at the source airport, or at the country itself if it has none, and aims at the
    /// destination's airport or country the same way.
    /// </summary>
    public override void Initialise(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
    {
        base.Initialise(vehicle, source, destination, color, colorRef);
        // Generate a random start and end position
        // Prevent planes spawning flush with airports so that raycasts have a consitent direction.
        Vector3 offset = new Vector3(0f, 0f, -0.2f);
        mStartPos = (source.mpAirport == null) ? source.transform.position : source.mpAirport.transform.position;
        mStartPos += offset;
        mTargetPos = (destination.mpAirport == null) ? destination.transform.position : destination.mpAirport.transform.position;
        mTargetPos += offset;
        // Pushes the target 0.03 further along the start-to-target direction; if start and target
        // coincide, Normalize yields a zero vector and no shift happens.
        mTargetPos = mTargetPos + (Vector3.Normalize(mTargetPos - mStartPos) * 0.03f);//move towards start
        SetupPlane(vehicle, source, destination, color, colorRef);
    }

    /// <summary>
    /// Explicit start or end positions replace the airport/country lookup for that end only; the z
    /// offset and the 0.03 target shift still apply.
    /// </summary>
    public override void InitialiseTargeted(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef, Vector3? startPos = null, Vector3? endPos = null)
    {
        base.InitialiseTargeted(vehicle, source, destination, color, colorRef, startPos, endPos);
        // Generate a random start and end position
        // Prevent planes spawning flush with airports so that raycasts have a consitent direction.
        Vector3 offset = new Vector3(0f, 0f, -0.2f);
        if (startPos.HasValue)
        {
            mStartPos = startPos.Value + offset;
        }
        else
        {
            mStartPos = (source.mpAirport == null) ? source.transform.position : source.mpAirport.transform.position;
            mStartPos += offset;
        }

        if (endPos.HasValue)
        { 
            mTargetPos = endPos.Value + offset;
        }
        else
        {
            mTargetPos = (destination.mpAirport == null) ? destination.transform.position : destination.mpAirport.transform.position;
            mTargetPos += offset;
        }
        mTargetPos = mTargetPos + (Vector3.Normalize(mTargetPos - mStartPos) * 0.03f);//move towards start
        SetupPlane(vehicle, source, destination, color, colorRef);
    }

    /// <summary>
    /// Shared by both initialisers once mStartPos and mTargetPos are set. The order of speed
    /// adjustments matters: the subtype picks a base speed, cure and response-team rules scale it,
    /// and a helicopter then overwrites it outright.
    /// </summary>
    private void SetupPlane(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
    {
        name = VehicleNameGenerator.Plane.Generate();
        enabled = true;

        // Flight progress runs from 0 at the start to 1 at arrival.
        mfFactor = 0f;

        // Recycle hides the shadow, so it has to be shown again for each new flight.
        shadow.SetActive(true);

        // The base choice reads meSType, while the adjustments below read vehicle.subType and
        // vehicle.type directly.
        switch (meSType)
        {
            case Vehicle.EVehicleSubType.Cure:
                {
                    baseScale = scaleCureVehicle;
                    speedModifier = speedCureVehicle;
                    break;
                }
            case Vehicle.EVehicleSubType.Fort:
                {
                    baseScale = scaleFortVehicle;
                    speedModifier = speedFortVehicle;
                    break;
                }
            // Escapee and mini fort flights share the small scale but fly at the fort speed.
            case Vehicle.EVehicleSubType.FortEscapees:
            case Vehicle.EVehicleSubType.MiniFort:
                {
                    baseScale = scaleMiniFortVehicle;
                    speedModifier = speedFortVehicle;
                    break;
                }
            case Vehicle.EVehicleSubType.ApeLabPlane:
                {
                    baseScale = scaleApeLabVehicle;
                    speedModifier = speedApeLabVehicle;
                    break;
                }
            case Vehicle.EVehicleSubType.Neurax:
                {
                    baseScale = scaleNeuraxVehicle;
                    speedModifier = speedNeuraxVehicle;
                    break;
                }
            case Vehicle.EVehicleSubType.CureInvestigate:
                {
                    // A positive override speed from the vehicle wins; otherwise response teams
                    // fly at 30.
                    speedModifier = vehicle.overrideFlightSpeed > 0f ? vehicle.overrideFlightSpeed : speedResponseTeam;
                    baseScale = scaleResponseTeam;
                    break;
                }
            case Vehicle.EVehicleSubType.Intel:
                {
                    if (vehicle.actingDisease != null && vehicle.actingDisease.easyIntel)
                        speedModifier = speedIntelVehicleEasy;
                    else
                        speedModifier = speedIntelVehicle;
                    baseScale = scaleIntelVehicle;
                    break;
                }
            default:
                {
                    baseScale = Random.Range(0.8f, 1f);
                    speedModifier = speedNormal;
                    break;
                }
        }

        minimumTakeoffDistance = 0f;
        takeoffPercentage = 0f;

        //Nerf for cure.
        if (vehicle.subType == Vehicle.EVehicleSubType.Cure && CGameManager.IsCureGame)
        {
            // For example, a cure flight in a cure game drops from 60 to 30.
            speedModifier /= 2f;
        }

        if (vehicle.subType == Vehicle.EVehicleSubType.CureInvestigate)
        {
            // Only one boost applies: the fast EMT flag is checked first, so 30 becomes 60, while
            // the other flag alone gives 105.
            if (vehicle.actingDisease != null && vehicle.actingDisease.HasFlag(Disease.EGenericDiseaseFlag.GeneFastResponseEMTs))
            {
                speedModifier *= 2f;
            }
            else if (vehicle.actingDisease != null && vehicle.actingDisease.HasFlag(Disease.EGenericDiseaseFlag.CheatTheAvengers))
            {
                speedModifier *= 3.5f;
            }
        }

        if (vehicle.type == Vehicle.EVehicleType.Helicopter)
        {
            // Replaces every speed set above, so a helicopter always flies at 30 whatever its
            // subtype. It then gets a minimum takeoff distance of 5/30, about 0.167, and spends a
            // quarter of the flight at each end taking off or landing.
            speedModifier = speedHelicopter;
            minimumTakeoffDistance = 5f / speedModifier;
            takeoffPercentage = 0.25f;
        }

        for (int i = 0; i < meshRenderers.Length; ++i)
        {
            // Reading .material gives each renderer its own material instance, so tinting one
            // vehicle leaves the others unchanged.
            meshRenderers[i].material.SetColor("_Color", color);
            meshRenderers[i].material.SetColor("_SpecColor", colorRef);
        }

        Color realDiseaseColor = diseaseColor;
        if (vehicle.hiddenInfected)
        {
            // Hidden infections trail white instead of the disease colour.
            realDiseaseColor = Color.white;
        }

        for (int i = 0; i < particleSystems.Length; ++i)
        {
            particleSystems[i].Clear();
            particleSystems[i].enableEmission = true;
            // Keeps each particle system's own alpha while replacing its colour.
            realDiseaseColor.a = particleSystems[i].startColor.a;
            particleSystems[i].startColor = realDiseaseColor;
        }

        // Worked example for distance 4: landing starts at 3.4, arc height is 0.4 and arc scale is
        // 1; at distance 1 these are 0.4, 0.1 and 0.65.
        mfDistance = Vector3.Distance(mStartPos, mTargetPos);
        mfArcFinish = mfDistance - mfArcLength;
        // Adding 5 to the distance makes longer trips slower but not in proportion: distance 1
        // divides by 6 and distance 10 by 15, so the longer flight takes 2.5 times as long, not
        // 10.
        mfFactorSpeed = CUtils.FloatRand(0.9f, 1.1f) * speedModifier * World.instance.gameSpeedModifier * BASE_SPEED_MULTIPLIER / (mfDistance + 5f);
        mfArcHeight = Mathf.Clamp(mfDistance * 0.1f, 0.05f, 0.7f);
        // When the distance is under 1.2, mfArcFinish falls below mfArcLength and the takeoff and
        // landing ranges overlap; Update checks takeoff first.
        mfArcScale = Mathf.Clamp(mfDistance / 3f, 0.65f, 1f);

        hasSetMax = false;

        float run = mTargetPos.x - mStartPos.x;
        float rise = mTargetPos.y - mStartPos.y;
        // Subtracting 90 degrees points the model's local up axis at the target; a target due
        // right gives atan2(0, 1) = 0, so the rotation is -90.
        mfRotation = ((Mathf.Atan2(rise, run)) * mfRadTofDeg) - 90.0f;
        transform.localEulerAngles = new Vector3(0.0f, 0.0f, mfRotation);
        transform.position = mStartPos;

        InitialiseDiseaseTrail();

        if(!scaleObject)
        {
            // Prefabs without a separate scale object scale the rotation object instead.
            scaleObject = rotationObject;
        }

        // Starts invisible until Update writes the first scale.
        scaleObject.transform.localScale = Vector3.zero;

        for (int i = 0; i < meshRenderers.Length; ++i)
        {
            meshRenderers[i].enabled = true;
        }

        gameObject.SetActive(true);

        // HACK: The Vehicle starts a frame late resulting in a visual popping of the vehicle. This should fix it.
        Update();
    }

    private void Update()
    {
		// Without a running game, or once the game has ended, nothing moves and the particle speed
		// is left unchanged.
		if(CGameManager.game == null)
		{
			return;
		}
		
        if(CGameManager.game.CurrentGameState == IGame.GameState.EndGame)
        {
            return;
        }

        //Update shader time shifted based on current actual speed of game.
        for (int i = 0; i < particleSystems.Length; ++i)
        {
            // Ties trail playback to game speed, so trails freeze when the game is paused.
            particleSystems[i].playbackSpeed = CGameManager.game.ActualSpeed;
        }

        if (CGameManager.game.ActualSpeed != 0)
        {
            // Arrival is reported one frame after mfFactor reaches 1, so the final position at the
            // target is drawn before the plane is recycled.
            if (arrived)
            {
                arrived = false;
                CGameManager.game.VehicleArrived(mpVehicle, mTargetPos);
                Recycle();
            }
            else
            {
                Vector3 currentPos = transform.position;

                currentPos.z = -0.15f;
                shadow.transform.position = currentPos;

                // mfFactorSpeed is the share of the flight covered per unit of game time.
                float deltaFactorSpeed = mfFactorSpeed * CGameManager.game.DeltaGameTime;
                mfFactor += deltaFactorSpeed;

                if (mfFactor >= 1.0f)
                {
                    mfFactor = 1.0f;
                    arrived = true;
                }

                // Distance already covered along the straight start-to-target line, used by the
                // plane's scale ramps.
                float distanceProportion = mfFactor * mfDistance;

                Vector3 newPos = Vector3.Lerp(mStartPos, mTargetPos, mfFactor);

                // Limiting takeoffPercentage to 0.5 stops the takeoff and landing phases from
                // overlapping.
                if (mpVehicle.type == Vehicle.EVehicleType.Helicopter && minimumTakeoffDistance > 0 && takeoffPercentage <= 0.5f)
                {
                    if(rotorProperties == null)
                    {
                        rotorProperties = new MaterialPropertyBlock();
                    }

                    // Set to 3 while the game runs; the paused branch sets it to 0 to stop the
                    // rotors.
                    rotorProperties.SetFloat("_RotationSpeedMultiplier", 3f);

                    float factorMinTakeoff = mfDistance;
                    float factor = 1f;
                    // Caps the scale on short hops: with a 0.25 share and a minimum of 0.167 this
                    // is distance times 1.5, so distance 0.4 gives 0.6 and anything from 0.667 up
                    // gives full size.
                    factor = Mathf.Clamp(factorMinTakeoff * takeoffPercentage / minimumTakeoffDistance, 0f, 1f);

                    float lerpFactor = mfFactor;
                    float nonLerpRotationFactor = 15f;
                    // Takeoff covers the first share of progress but only the first 5% of the
                    // ground track while the helicopter climbs and grows. For example, at mfFactor
                    // 0.125 the local factor is 0.5, giving 2.5% of the route, a 0.75 degree pitch
                    // and half the arc height.
                    if (lerpFactor < takeoffPercentage)
                    {
                        lerpFactor /= takeoffPercentage;

                        newPos = Vector3.Lerp(mStartPos, mTargetPos, lerpFactor * 0.05f);
                        nonLerpRotationFactor *= 0.1f;
                        nonLerpRotationFactor *= lerpFactor;

                        scaleObject.transform.localScale = Vector3.one * Mathf.Min(factor, lerpFactor) * baseScale;
                        // Rotor blades are still on the ground phases of takeoff and landing.
                        rotorProperties.SetFloat("_Speed", 0f);
                        for (int i = 0; i < rotorRenderers.Length; ++i)
                        {
                            rotorRenderers[i].SetPropertyBlock(rotorProperties);
                        }

                        newPos.z -= mfArcHeight * lerpFactor;
                    }
                    else if (lerpFactor >= (1f - takeoffPercentage))
                    {
                        // Mirrors takeoff over the last share, running the local factor from 1
                        // down to 0. At mfFactor 0.875 it is 1 - 0.125/0.25 = 0.5, which places
                        // the helicopter at 97.5% of the route.
                        lerpFactor = 1f - (lerpFactor - (1f - takeoffPercentage)) / takeoffPercentage;

                        newPos = Vector3.Lerp(mStartPos, mTargetPos, 0.95f + (1f - lerpFactor) * 0.05f);
                        nonLerpRotationFactor *= 0.1f;
                        nonLerpRotationFactor *= lerpFactor;

                        rotorProperties.SetFloat("_Speed", 0);
                        scaleObject.transform.localScale = Vector3.one * Mathf.Min(factor, lerpFactor) * baseScale;
                        for (int i = 0; i < rotorRenderers.Length; ++i)
                        {
                            rotorRenderers[i].SetPropertyBlock(rotorProperties);
                        }

                        newPos.z -= mfArcHeight * lerpFactor;
                    }
                    else
                    {
                        // Maps progress between the two ground phases onto 0–1 and flies the
                        // middle 90% of the route; at mfFactor 0.5 this gives 0.5, the midpoint.
                        float factorAdjusted = (mfFactor - takeoffPercentage) / (1f - takeoffPercentage * 2f);
                        newPos = Vector3.Lerp(mStartPos, mTargetPos, 0.05f + factorAdjusted * 0.9f);
                        lerpFactor = 1f;

                        lerpFactor = Mathf.Min(factor, lerpFactor);

                        scaleObject.transform.localScale = Vector3.one * lerpFactor * baseScale;

                        // Peaks at 0.5 mid-cruise and is 0 at both ends. The pitch therefore runs
                        // from 1.5 degrees, matching where takeoff ends, up to 16.5 degrees at the
                        // midpoint.
                        float speedFactor = 0.5f - Mathf.Abs(factorAdjusted - 0.5f);
                        nonLerpRotationFactor *= 0.1f + Mathf.Clamp01(speedFactor * 4f);

                        // Rotors stay still near the ends of cruise and reach full speed 1 at the
                        // midpoint.
                        if(speedFactor < 0.1f)
                        {
                            speedFactor = 0f;
                        }
                        else
                        {
                            speedFactor = Mathf.Clamp01(speedFactor * 2f);
                        }

                        rotorProperties.SetFloat("_Speed", speedFactor);
                        for (int i = 0; i < rotorRenderers.Length; ++i)
                        {
                            rotorRenderers[i].SetPropertyBlock(rotorProperties);
                        }

                        newPos.z -= mfArcHeight * lerpFactor;
                    }

                    // The pitch is applied about local x on the rotation object, under the heading
                    // set on this transform.
                    rotationObject.transform.localEulerAngles = new Vector3(nonLerpRotationFactor, 0f, 0f);
                }
                else
                {
                    // Scale grows from a floor of 0.3 with distance covered. For example, 0.3
                    // covered with arc scale 1 and base scale 1 gives 0.5.
                    if(distanceProportion < mfArcLength)
                    {
                        //we're taking off, ramp up scale
                        float scaleFactor = Mathf.Max((distanceProportion / mfArcLength) * mfArcScale * baseScale, 0.3f);
                        scaleObject.transform.localScale = Vector3.one * scaleFactor;
                    }
                    else if(distanceProportion > mfArcFinish)
                    {
                        //we're landing, ramp down scale
                        float scaleFactor = Mathf.Max((1.0f - (distanceProportion - mfArcFinish) / mfArcLength) * mfArcScale * baseScale, 0.3f);
                        scaleObject.transform.localScale = Vector3.one * scaleFactor;
                    }
                    else if(!hasSetMax)
                    {
                        hasSetMax = true;
                        scaleObject.transform.localScale = Vector3.one * mfArcScale * baseScale;
                    }

                    // The sine lift is 0 at both ends and reaches the full arc height at mfFactor
                    // 0.5.
                    newPos.z -= (Mathf.Sin(mfFactor * Mathf.PI) * mfArcHeight);

                    // Pitch follows this frame's climb or descent relative to the horizontal
                    // movement, so it must be measured before the position is updated below.
                    Vector3 delta = newPos - transform.position;
                    float angle = Mathf.Atan2(delta.z, Mathf.Pow(Mathf.Pow(delta.x, 2f) + Mathf.Pow(delta.y, 2f), 0.5f));

                    rotationObject.transform.localEulerAngles = new Vector3(angle * mfRadTofDeg, 0.0f, 0.0f);
                }

                transform.position = newPos;

                // The trail is updated after the move, so it follows the new position.
                UpdateDiseaseTrail();
            }
        }
        else
        {
            // While paused, helicopter rotors are stopped by setting their multiplier to 0.
            if (mpVehicle.type == Vehicle.EVehicleType.Helicopter && minimumTakeoffDistance > 0 && takeoffPercentage <= 0.5f)
            {
                if (rotorProperties == null)
                {
                    rotorProperties = new MaterialPropertyBlock();
                }

                rotorProperties.SetFloat("_RotationSpeedMultiplier", 0f);
            
                for (int i = 0; i < rotorRenderers.Length; ++i)
                {
                    rotorRenderers[i].SetPropertyBlock(rotorProperties);
                }
            }
        }
    }

    /// <summary>
    /// Kills the plane.
    /// </summary>
    public override void Recycle()
    {
        // Hides the plane at once but keeps its particles, so emitted trail particles stay visible
        // while they fade.
        base.Recycle();

        for (int i = 0; i < meshRenderers.Length; ++i)
        {
            meshRenderers[i].enabled = false;
        }

        for (int i = 0; i < particleSystems.Length; ++i)
        {
            particleSystems[i].enableEmission = false;
        }

        shadow.SetActive(false);

        //fade out here
        enabled = false;
        StartCoroutine(DoRecycle());
    }

    /// <summary>
    /// Waits 2 seconds of scaled Unity time rather than game time before FinishRecycle; subclasses
    /// can override the delay.
    /// </summary>
    protected virtual IEnumerator DoRecycle()
    {
        yield return new WaitForSeconds(2f);
        FinishRecycle();
    }
}
