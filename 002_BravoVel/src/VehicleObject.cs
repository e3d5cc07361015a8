using UnityEngine;

/// <summary>
/// Base of the map objects that carry a Vehicle along its route (planes, missiles, hordes, drones,
/// flying creatures). Subclasses move mfFactor from 0 to 1 between mStartPos and mTargetPos each
/// frame in their own way; this base holds the route, drops the disease trail behind an infected
/// vehicle, and moves a vehicle with no movement of its own in a straight line at baseSpeed.
/// </summary>
public class VehicleObject : ScaleObject
{
    /// <summary>Same scale as Vehicle's: a speed of 142 covers 10 map units per unit of game time.</summary>
    public const float BASE_SPEED_MULTIPLIER = Vehicle.BASE_SPEED_MULTIPLIER;

    /// <summary>Flat distance travelled between two trail dots, in map units.</summary>
    public float diseaseDotSpacing = 0.1f;

    /// <summary>Speed of a straight-line trip (same scale as the planes' speeds).</summary>
    public float baseSpeed = 142f;

    [HideInInspector]
    public Vehicle mpVehicle;
    [HideInInspector]
    public Vehicle.EVehicleSubType meSType;
    [HideInInspector]
    public Country source;
    [HideInInspector]
    public Country destination;
    /// <summary>Infected colour of the disease the vehicle carries (white when it carries none).</summary>
    [HideInInspector]
    public Color diseaseColor = Color.white;

    [HideInInspector]
    public Vector3 mStartPos;
    [HideInInspector]
    public Vector3 mTargetPos;
    /// <summary>Progress along the route, 0 at mStartPos and 1 at mTargetPos.</summary>
    [HideInInspector]
    public float mfFactor;
    [HideInInspector]
    public float mfFactorSpeed;
    [HideInInspector]
    public float mfDistance;
    [HideInInspector]
    public bool arrived;

    /// <summary>True while the vehicle leaves trail dots.</summary>
    [HideInInspector]
    public bool diseased;
    /// <summary>Flat distance travelled since the last trail dot.</summary>
    [HideInInspector]
    public float diseaseDotCounter;

    private Vector3 lastTrailPosition;
    private int trailDiseaseID = -1;

    // Ends of a straight-line trip, set up on its first frame.
    private Vector3 tripStart;
    private Vector3 tripEnd;
    private bool tripStarted;

    public virtual void Initialise(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef)
    {
        SetupRoute(vehicle, source, destination, null, null);
    }

    /// <summary>
    /// As Initialise, for a trip between given points. Subclasses read startPos and endPos; a null
    /// one falls back to the country's own position.
    /// </summary>
    public virtual void InitialiseTargeted(Vehicle vehicle, CountryView source, CountryView destination, Color color, Color colorRef, Vector3? startPos = null, Vector3? endPos = null)
    {
        SetupRoute(vehicle, source, destination, startPos, endPos);
    }

    private void SetupRoute(Vehicle vehicle, CountryView sourceView, CountryView destinationView, Vector3? startPos, Vector3? endPos)
    {
        mpVehicle = vehicle;
        meSType = vehicle.subType;
        source = vehicle.source ?? (sourceView != null ? sourceView.GetCountry() : null);
        destination = vehicle.destination ?? (destinationView != null ? destinationView.GetCountry() : null);

        mfFactor = 0f;
        mfFactorSpeed = 0f;
        mfDistance = 0f;
        arrived = false;
        diseased = false;
        diseaseDotCounter = 0f;
        trailDiseaseID = -1;

        Disease carried = CarriedDisease();
        diseaseColor = (carried != null && CGameManager.game) ? CGameManager.game.GetColourSet(carried).infectedColour : Color.white;

        tripStart = startPos ?? (sourceView != null ? sourceView.transform.position : transform.position);
        tripEnd = endPos ?? (destinationView != null ? destinationView.transform.position : tripStart);
        tripStarted = false;
    }

    /// <summary>
    /// The straight-line trip; subclasses replace it with their own Update. Arrival is reported on
    /// the frame after the vehicle reaches the target.
    /// </summary>
    private void Update()
    {
        IGame game = CGameManager.game;
        if (mpVehicle == null || !game || World.instance == null || game.CurrentGameState == IGame.GameState.EndGame)
        {
            return;
        }
        if (!tripStarted)
        {
            tripStarted = true;
            mStartPos = tripStart;
            mTargetPos = tripEnd;
            mfDistance = Vector3.Distance(mStartPos, mTargetPos);
            // As for planes: the added 5 keeps short trips from being instant.
            mfFactorSpeed = baseSpeed * World.instance.gameSpeedModifier * BASE_SPEED_MULTIPLIER / (mfDistance + 5f);
            transform.position = mStartPos;
            InitialiseDiseaseTrail();
        }
        if (game.ActualSpeed == 0)
        {
            return;
        }
        if (arrived)
        {
            Vehicle vehicle = mpVehicle;
            Recycle();
            game.VehicleArrived(vehicle, mTargetPos);
            FinishRecycle();
            return;
        }

        mfFactor = Mathf.Min(1f, mfFactor + mfFactorSpeed * game.DeltaGameTime);
        transform.position = Vector3.Lerp(mStartPos, mTargetPos, mfFactor);
        mpVehicle.currentPosition = transform.position;
        mpVehicle.travelProgress = mfFactor;
        UpdateDiseaseTrail();
        arrived = mfFactor >= 1f;
    }

    /// <summary>
    /// Stops the trail and the trip. Subclasses hide the object and call FinishRecycle once their
    /// effects have faded.
    /// </summary>
    public virtual void Recycle()
    {
        arrived = false;
        diseased = false;
    }

    /// <summary>Puts the object away for reuse; subclasses that are not pooled destroy it instead.</summary>
    protected virtual void FinishRecycle()
    {
        mpVehicle = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts the trail at mStartPos. A vehicle carrying infection leaves dots, and its route is
    /// marked as one the disease has travelled.
    /// </summary>
    protected void InitialiseDiseaseTrail()
    {
        diseaseDotCounter = 0f;
        lastTrailPosition = mStartPos;

        Disease carried = CarriedDisease();
        trailDiseaseID = carried != null ? carried.id : -1;
        if (!diseased)
        {
            diseased = carried != null && CarriesInfection();
        }

        if (diseased && trailDiseaseID >= 0 && DiseaseTrailParticles.instance != null && CGameManager.game
            && source != null && destination != null && source != destination)
        {
            DiseaseTrailParticles.instance.SetDiseaseTransferRoute(trailDiseaseID, source, destination, mpVehicle.type);
        }
    }

    /// <summary>Drops a dot each time the vehicle has moved diseaseDotSpacing across the map.</summary>
    protected void UpdateDiseaseTrail()
    {
        Vector3 position = transform.position;
        Vector3 step = position - lastTrailPosition;
        step.z = 0f;
        lastTrailPosition = position;

        if (!diseased || trailDiseaseID < 0 || mpVehicle == null || DiseaseTrailParticles.instance == null || !CGameManager.game)
        {
            return;
        }

        diseaseDotCounter += step.magnitude;
        if (diseaseDotCounter < diseaseDotSpacing)
        {
            return;
        }
        diseaseDotCounter = 0f;

        if (destination != null && !CGameManager.game.CanSeeDots(destination))
        {
            return;
        }
        DiseaseTrailParticles.instance.AddParticle(position, diseaseColor, trailDiseaseID, mpVehicle.type);
    }

    /// <summary>The acting disease, otherwise the first disease with people or creatures on board.</summary>
    private Disease CarriedDisease()
    {
        if (mpVehicle == null)
        {
            return null;
        }
        if (mpVehicle.actingDisease != null)
        {
            return mpVehicle.actingDisease;
        }
        if (World.instance == null)
        {
            return null;
        }
        int count = World.instance.diseases.Count;
        for (int d = 0; d < count; d++)
        {
            if (Carries(d))
            {
                return World.instance.GetDisease(d);
            }
        }
        return null;
    }

    private bool CarriesInfection()
    {
        if (mpVehicle.actingDisease == null)
        {
            return true; // found through its passengers
        }
        return Carries(mpVehicle.actingDisease.id);
    }

    private bool Carries(int d)
    {
        return (mpVehicle.infected != null && d < mpVehicle.infected.Length && mpVehicle.infected[d] > 0)
            || (mpVehicle.zombies != null && d < mpVehicle.zombies.Length && mpVehicle.zombies[d] > 0)
            || (mpVehicle.apes != null && d < mpVehicle.apes.Length && mpVehicle.apes[d] > 0);
    }
}
