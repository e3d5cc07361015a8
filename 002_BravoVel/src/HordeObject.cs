/*
 * Animates a horde travelling in a straight line from a source country view to a destination as
 * particle and smoke systems whose emission grows with the base-10 log of the head count.
 * Initialise and InitialiseTargeted set the end points and call SetupHorde, which for hordes other
 * than ape and vampire types moves the target to where the path enters the destination, sizes the
 * particles and allows movement after 0.1 seconds. Update advances mfFactor by game time, slows
 * the horde over water, tracks the current country for ape hordes and removes an ape horde once a
 * disease-turn check finds no apes. Arrival is reported on the frame after the end is reached,
 * then Recycle stops emission and destroys the object 4 seconds later.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class HordeObject : VehicleObject
{
    #region members
    public ParticleSystem particleSystem;
    public ParticleSystem smokeSystem;

    /// <summary>
    /// Inspector emission rates are captured in Awake and used as the base that all later scaling
    /// multiplies.
    /// </summary>
    float baseEmissionRate;
    float baseSmokeEmissionRate;
    LayerMask groundMask;
    /// <summary>
    /// These extra systems only get a single burst when the horde spawns.
    /// </summary>
    public ParticleSystem[] particleSystemInitial;
    float lastRate;

    public CountryView hordeContainer;

    /// <summary>
    /// Stays false until EnableMovement runs, and Update does nothing while it is false.
    /// </summary>
    bool moving;

    /// <summary>
    /// Kept as a field so OnDrawGizmos can draw the extended target check.
    /// </summary>
    Vector3 mExtended;

    long totalZombies;
    long totalApes;

    IGame game;
    #endregion

    void Awake()
    {
        baseEmissionRate = particleSystem.emissionRate;
        baseSmokeEmissionRate = smokeSystem.emissionRate;
    }

    public override void Initialise(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
    {
        base.Initialise(vehicle, source, destination, color, colorRef);

        // Both ends get the same small z offset; the targeted version uses -0.1 instead.
        Vector3 posOffset = new Vector3(0, 0, -0.05f);
        mStartPos = source.transform.position + posOffset;
        mTargetPos = destination.transform.position + posOffset;

        SetupHorde(vehicle, source, destination, color, colorRef);

        game = CGameManager.game;
    }

    public override void InitialiseTargeted(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef, Vector3? startPos = null, Vector3? endPos = null)
    {
        base.InitialiseTargeted(vehicle, source, destination, color, colorRef, startPos, endPos);

        Vector3 posOffset = new Vector3(0, 0, -0.1f);
        // Either end point falls back to its country view's position when no explicit position is
        // given.
        mStartPos = (startPos == null ? source.transform.position : (Vector3)startPos) + posOffset;
        mTargetPos = (endPos == null ? destination.transform.position : (Vector3)endPos) + posOffset;

        game = CGameManager.game;

        SetupHorde(vehicle, source, destination, color, colorRef);
    }

    void SetupHorde(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
    {
        groundMask = CInterfaceManager.instance.countryLayer;

        moving = false;
        mfFactor = 0f;

        diseaseDotCounter = 0f;
        diseased = true;

        // randomise final positions

        Vector3 start = mStartPos;
        Vector3 end = mTargetPos;

        // A step of 0.1 units in the travel direction, used below to push the target just past the
        // entry point.
        Vector3 dir = (end - start).normalized * 0.1f;
        start.z -= 0.2f;
        end.z -= 0.7f;

        // Starts as the full straight-line length, so a hit replaces the target only if it is
        // closer to the start than that.
        float shortestDistance = (end - start).magnitude;

        if (vehicle.subType != Vehicle.EVehicleSubType.ApeHorde &&
            vehicle.subType != Vehicle.EVehicleSubType.ApeHordeNoColony &&
            vehicle.subType != Vehicle.EVehicleSubType.VampireHordeFast && vehicle.subType != Vehicle.EVehicleSubType.VampireHordeSlow
            )
        {
            // A capsule of radius 0.01, swept from 2 units back along the travel segment, collects
            // the country colliders the path crosses; hits on the destination's collider are
            // candidate entry points, and the nearest one becomes the target.
            var capsCol = Physics.CapsuleCastAll(start - Vector3.forward * 2f, end - Vector3.forward * 2f, 0.01f, Vector3.forward, groundMask);
            for (int i = 0; i < capsCol.Length; i++)
            {
                CountryView cView = capsCol[i].collider.GetComponent<CountryView>();
                if (cView && cView.countryID == destination.countryID)
                {
                    float newDist = Vector3.Distance(capsCol[i].point, start);
                    if (shortestDistance < 0 || newDist < shortestDistance)
                    {
                        shortestDistance = newDist;
                        mTargetPos = capsCol[i].point;
                    }
                }
            }

            // The target is pushed 0.1 units further in, and kept only if a 4-unit raycast through
            // that point hits some collider on any layer.
            mExtended = mTargetPos + dir;

            if (Physics.Raycast(mExtended + Vector3.back * 2f, Vector3.forward, 4f))
            {
                mTargetPos = mExtended;
            }
        }

        // Measured between the stored end points, not the z-shifted copies used for the cast.
        mfDistance = Vector3.Distance(mStartPos, mTargetPos);

        // The particle emitters sit 0.23 units ahead of the horde in its travel direction, at z
        // 0.1.
        Vector3 localOffset = (mTargetPos - mStartPos).normalized * 0.23f;
        localOffset.z = 0.1f;
        particleSystem.transform.localPosition = localOffset;
        smokeSystem.transform.localPosition = localOffset;
        transform.position = mStartPos;

        InitialiseDiseaseTrail();

        // randomise speed
        randSpeed = CUtils.FloatRand(0.9f, 1.1f);
        // A random factor between 0.9 and 1.1 makes hordes on similar routes move at slightly
        // different speeds.
        mfFactorSpeed = (float)mpVehicle.hordeSpeed * randSpeed;

        // horde moving stats
        totalZombies = 0;

        // A null zombie or ape array simply leaves that total at zero.
        if (mpVehicle.zombies != null)
            for (int i = 0; i < mpVehicle.zombies.Length; i++)
            {
                totalZombies += mpVehicle.zombies[i];
            }

        totalApes = 0;

        if (mpVehicle.apes != null)
            for (int i = 0; i < mpVehicle.apes.Length; i++)
            {
                totalApes += mpVehicle.apes[i];
            }

        // Only zombies count at setup. Example: 1000 zombies gives log10 of 3, divided by 2.5 is
        // 1.2 times the base rate; 0 zombies gives a log of negative infinity, which the clamp
        // turns into 0.1.
        float emissionFactor = Mathf.Clamp(Mathf.Log10(totalZombies) / 2.5f, 0.1f, 10f);

        particleSystem.emissionRate = emissionFactor * baseEmissionRate;
        smokeSystem.emissionRate = emissionFactor * baseSmokeEmissionRate;

        // Scale is half the emission factor held between 0.25 and 1, so the factor of 1.2 gives a
        // scale of 0.6.
        float scaleFactor = Mathf.Clamp(emissionFactor / 2f, 0.25f, 1f);
        particleSystem.transform.localScale = scaleFactor * new Vector3(1f, 1f, 0.001f);

        lastRate = emissionFactor;

        if (emissionFactor > 0)
            StartCoroutine(InitialEmission(emissionFactor));

        // Continuous emission starts off; Update turns it on once the horde is moving and far
        // enough from its target.
        particleSystem.enableEmission = false;
        smokeSystem.enableEmission = false;

        gameObject.SetActive(true);
        enabled = true;

        StartCoroutine(EnableMovement());
    }

    IEnumerator InitialEmission(float rate)
    {
        // The burst waits one frame after setup.
        yield return null;

        for (int i = 0; i < particleSystemInitial.Length; i++)
        {
            // Example: rate 1.2 and a system emission rate of 10 give floor(6.0), so 6 particles.
            particleSystemInitial[i].Emit(Mathf.FloorToInt(rate * 0.5f * particleSystemInitial[i].emissionRate));
        }
    }

    IEnumerator EnableMovement()
    {
        yield return new WaitForSeconds(0.1f);
        moving = true;
    }

    #region ape horde update
    /// <summary>
    /// Called only for ape hordes, with the country under the horde or null when it is over water.
    /// </summary>
    void UpdateContainerCountry(Country c)
    {
        // The game is notified only when the country actually changes.
        if (mpVehicle.currentCountry != c)
        {
            // clear colony position if ape horde sets off
            if (mpVehicle.subType == Vehicle.EVehicleSubType.ApeHorde &&
                mpVehicle.currentCountry != null && !mpVehicle.currentCountry.hasApeColony)
            {
                mpVehicle.currentCountry.apeColonyPosition = null;
            }

            game.HordeCountryChange(this, c);

            if (c != null)
            {
                mpVehicle.currentCountry = c;
            }
            else
            {
                // Entering water records the country just left in lastHordeCountry.
                if (mpVehicle.currentCountry != null) mpVehicle.lastHordeCountry = mpVehicle.currentCountry;

                mpVehicle.currentCountry = null;
            }
        }

        // assign death position to ape horde
        if (mpVehicle.subType == Vehicle.EVehicleSubType.ApeHorde &&
            mpVehicle.currentCountry != null && !mpVehicle.currentCountry.hasApeColony)
        {
            mpVehicle.currentCountry.apeColonyPosition = transform.position;
        }
    }

    /// <summary>
    /// Starts at -1 so the first Update always runs the population check.
    /// </summary>
    int lastPopCheckTurn = -1;
    void CheckApeHordePopulation()
    {
        if (mpVehicle.currentCountry == null) return;

        totalApes = 0;
        Country country = mpVehicle.currentCountry;

        for (int d = 0; d < mpVehicle.apes.Length; d++)
        {
            if (mpVehicle.apes[d] > 0)
            {
                Disease disease = World.instance.GetDisease(d);
                // For each disease with apes in the horde, the larger of the horde's count and the
                // country's infected apes is added. Example: 50 in the horde and 80 in the country
                // adds 80.
                totalApes += Mathf.Max((int)mpVehicle.apes[d], (int)disease.GetLocalDisease(country).apeInfectedPopulation);
            }
        }

        // With no apes left, diagnostics are logged and, outside a replay, the game is told the
        // vehicle disappeared and the horde is recycled; during a replay it keeps moving.
        if (totalApes == 0)
        {
            Debug.Log("APES: " + mpVehicle.apes.Length);

            for (int d = 0; d < mpVehicle.apes.Length; d++)
            {
                Disease disease = World.instance.GetDisease(d);

                Debug.Log("COUNTRY: " + country.id + " APES: " + disease.GetLocalDisease(country).apeInfectedPopulation);
            }

            if (!game.IsReplayActive)
            {
                if (game)
                {
                    game.VehicleDisappeared(mpVehicle);
                }

                Recycle();
            }
        }
    }
    #endregion

    void Update()
    {
        // Nothing moves until EnableMovement has run and the game, world and vehicle all exist
        // outside the end-game state.
        if (!moving) return;

        if (game == null) return;
        if (World.instance == null) return;
        if (mpVehicle == null) return;
        if (game.CurrentGameState == IGame.GameState.EndGame) return;

        if (particleSystem != null)
        {
            // Particle playback follows game speed, so the effects freeze while the game is
            // paused.
            particleSystem.playbackSpeed = (float)game.ActualSpeed;
        }

        if (smokeSystem != null)
        {
            smokeSystem.playbackSpeed = (float)game.ActualSpeed;
        }

        // A paused game stops movement after the particles have been slowed to speed 0.
        if (game.ActualSpeed == 0) return;

        // Progress is recorded before this frame's advance.
        mpVehicle.travelProgress = mfFactor;

        RaycastHit hit;
        // A ray from half a unit behind along forward, up to 10 units, hits the country layer only
        // when the horde is over land.
        if (Physics.Raycast(new Ray(transform.position - transform.forward * 0.5f, transform.forward), out hit, 10, groundMask))
        {
            mfFactorSpeed = randSpeed * mpVehicle.hordeSpeed;

            if (!game.IsReplayActive)
            {
                CountryView cView = null;

                if (hit.collider != null)
                {
                    cView = hit.collider.GetComponent<CountryView>();
                }

                // update country if ape horde
                if (cView != null && (mpVehicle.subType == Vehicle.EVehicleSubType.ApeHorde || mpVehicle.subType == Vehicle.EVehicleSubType.ApeHordeNoColony))
                {
                    UpdateContainerCountry(cView.GetCountry());
                }
            }
        }
        else
        {
            // No land below means water, where the horde speed is multiplied by hordeWaterSpeed.
            mfFactorSpeed = randSpeed * mpVehicle.hordeSpeed * mpVehicle.hordeWaterSpeed;

            if (!game.IsReplayActive)
            {
                // reference no country
                if (mpVehicle.subType == Vehicle.EVehicleSubType.ApeHorde || mpVehicle.subType == Vehicle.EVehicleSubType.ApeHordeNoColony)
                {
                    UpdateContainerCountry(null);
                }
            }
        }

        // Check ape horde population
        if (mpVehicle.subType == Vehicle.EVehicleSubType.ApeHorde || mpVehicle.subType == Vehicle.EVehicleSubType.ApeHordeNoColony)
        {
            // The population check runs once per disease turn rather than every frame.
            if (World.instance.DiseaseTurn != lastPopCheckTurn)
            {
                lastPopCheckTurn = World.instance.DiseaseTurn;
                CheckApeHordePopulation();
            }
        }

        mpVehicle.currentPosition = transform.position;

        if (game.ActualSpeed != 0)
        {
            // Arrival is handled on the frame after mfFactor reaches 1, so the horde is drawn at
            // the target before the game is notified.
            if (arrived)
            {
                arrived = false;
                game.VehicleArrived(mpVehicle, mTargetPos);
                Recycle();
                return;
            }

            // During travel, apes count towards the effect size as well as zombies.
            long numZombies = totalZombies + totalApes;

            // if we are a regular horde and in a country
            if (mpVehicle.subType == Vehicle.EVehicleSubType.NormalHorde && mpVehicle.currentCountry != null)
            {
                // and the number of zombies is larger than the country, clamp to the country's numbers
                if (numZombies > mpVehicle.currentCountry.totalZombie) numZombies = mpVehicle.currentCountry.totalZombie;

                // clamp to at least one zombie
                if (numZombies < 1) numZombies = 1;
            }

            if (particleSystem != null && smokeSystem != null)
            {
                float emissionFactor = Mathf.Clamp(Mathf.Log10(numZombies) / 2.5f, 0.1f, 10f);

                // Emission and scale are only rewritten when the factor changes.
                if (emissionFactor != lastRate)
                {
                    lastRate = emissionFactor;
                    particleSystem.emissionRate = emissionFactor * baseEmissionRate;
                    smokeSystem.emissionRate = emissionFactor * baseSmokeEmissionRate;
                    float scaleFactor = Mathf.Clamp(emissionFactor / 2f, 0.25f, 1f);
                    particleSystem.transform.localScale = scaleFactor * new Vector3(1f, 1f, 0.001f);
                }
            }

            // Distance covered this frame is speed times the world speed modifier times
            // BASE_SPEED_MULTIPLIER times the game's delta time.
            float timeDelta = mfFactorSpeed * World.instance.gameSpeedModifier * BASE_SPEED_MULTIPLIER * game.DeltaGameTime;
            // Dividing by the distance turns it into a fraction of the trip; the extra 0.01 keeps
            // the division finite when start and target coincide.
            mfFactor += timeDelta / (mfDistance + 0.01f);

            transform.position = Vector3.Lerp(mStartPos, mTargetPos, mfFactor);

            // The horde copies the zoom camera's rotation so it faces the view.
            if (Camera_Zoom.instance)
                transform.localRotation = Camera_Zoom.instance.transform.localRotation;

            if (particleSystem != null && smokeSystem != null)
            {
                // Emission stops when the remaining distance is shorter than the distance
                // travelled in one sixth of a particle lifetime at the current game speed, and
                // restarts if that no longer holds.
                if ((1f - mfFactor) * mfDistance < mfFactorSpeed * BASE_SPEED_MULTIPLIER *
                    game.ActualSpeed * particleSystem.startLifetime / 6f)
                {
                    particleSystem.enableEmission = false;
                    smokeSystem.enableEmission = false;
                }
                else if (!particleSystem.enableEmission)
                {
                    particleSystem.enableEmission = true;
                    smokeSystem.enableEmission = true;
                }
            }

            if (mfFactor >= 1f)
            {
                // Progress is held at exactly 1 and arrival is flagged for the next frame.
                mfFactor = 1f;
                arrived = true;
            }
            else
            {
                UpdateDiseaseTrail();
            }
        }
    }

    public override void Recycle()
    {
        base.Recycle();
        Debug.Log ("RECYCLING HORDE OBJECT");

        // Disabling stops Update. Emission stops and playback returns to normal speed, so live
        // particles play out during the 4 seconds before the object is destroyed.
        enabled = false;

        if (particleSystem != null)
        {
            particleSystem.playbackSpeed = 1;
            particleSystem.enableEmission = false;
        }

        if (smokeSystem != null)
        {
            smokeSystem.playbackSpeed = 1;
            smokeSystem.enableEmission = false;
        }

        Invoke("FinishRecycle", 4f);
    }

    protected override void FinishRecycle()
    {
        // FinishRecycle destroys the whole horde GameObject.
        Destroy(gameObject);
    }

    /// <summary>
    /// Stays 1 until SetupHorde picks a random value.
    /// </summary>
    float randSpeed = 1f;

    /// <summary>
    /// Editor gizmos show the straight path and the extended target check.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.DrawLine(mStartPos, mTargetPos);

        Gizmos.DrawLine(mExtended - Vector3.forward * 2, mExtended + Vector3.forward * 2);
        Gizmos.DrawSphere(mExtended - Vector3.forward * 2, 1);
    }
}
