/*
 * Models one moving object on the map, such as a plane, boat, horde, drone or meteor, and pools
 * instances in the static recycle list. Create reuses the oldest pooled entry after resetting it,
 * or constructs a new one, and Destroy clears the country before pooling. Cargo is kept in
 * per-disease arrays indexed by Disease.id. The currentCountry setter keeps country counters in
 * step, and each route method assigns the country through it. hordeSpeed and hordeWaterSpeed
 * average the speeds of the diseases carried, with vampire sub types handled apart.
 */
using UnityEngine;
using System.Collections.Generic;

public class Vehicle
{
    public enum EVehicleType
    {
        None = 0,
        Airplane = 1,
        Boat = 2,
        ZombieHorde = 3,
        Drone = 4,
        Missile = 5,
        TargetingDrone = 6,
        Helicopter = 7,
        Meteor = 8
    }

    /// <summary>
    /// NormalHorde, VampireTravel and VampireReturn share the values of Normal, VampireHordeSlow
    /// and VampireHordeFast, so a test against either name of a pair matches the same vehicles.
    /// </summary>
    public enum EVehicleSubType
    {
        Normal = 0,
        NormalHorde = Normal,
        Cure = 1,
        Neurax = 2,
        Fort = 3,
        MiniFort = 4,
        ApeHorde = 5,
        ApeLabPlane = 6,
        ApeHordeNoColony = 7,
        Unscheduled = 8,
        Nuke = 9,
        TargetingDrone_Linear = 10,
        FortEscapees = 11,
        VampireHordeFast = 12,
        VampireHordeSlow = 13,
        VampireTravel = VampireHordeSlow,
        VampireReturn = VampireHordeFast,
        TargetingDrone_Circular = 14,
        CureInvestigate = 15,
        Intel = 16,
        Blue = 17,
        Xeno_Meteor = 18,
        Xeno_Start_Meteor = 19,
    }

    /// <summary>
    /// Scales circleRadius into world distance for the colony and horde range checks.
    /// </summary>
    public const float BASE_SPEED_MULTIPLIER = 0.07042254f;
    public int id;

    private static int idCounter = 0;

    public EVehicleType type;
    public Disease actingDisease;
    public EVehicleSubType subType;

    /// <summary>
    /// The Add methods index these arrays by Disease.id, size them to
    /// World.instance.diseases.Count, and keep the totals alongside.
    /// </summary>
    public int[] infected;    // The number of infected in it
    public long[] zombies;
    public long[] apes;
    public float[] apesEnteringDead;
    public float[] apesHordeRatio;
    public long[] apesStashed;
    public int infectedTotal;
    public long zombieTotal;
    public long apeTotal;


    public Vector3? currentPosition;        // Where it actually is in the world (used by targeting drones)
    public Vector3? sourcePosition;
    public Vector3? destinationPosition;
    public float delay;
    /// <summary>
    /// Holds the id of the vampire carried, which hordeSpeed looks up through the acting disease.
    /// </summary>
    public int vampireID;
    public int payload;

    private Country _currentCountry;
    /// <summary>
    /// The setter keeps country counters in step. It adjusts the ape horde flag for ape hordes, and
    /// numHordesFrom for zombie hordes. Both the increment and the decrement happen only for zombie
    /// hordes.
    /// </summary>
    public Country currentCountry
    {
        get { return _currentCountry; }
        // The old country is decremented before the field changes and the new one incremented
        // after. Assigning the same country again therefore nets zero, and assigning null only
        // releases the old one.
        set
        {
            // For an ape horde, moving into the same country leaves apeHordeMoving true, since the
            // old country is cleared before the new one is set.
            if (subType == EVehicleSubType.ApeHorde || subType == EVehicleSubType.ApeHordeNoColony)
            {
                if (_currentCountry != null)
                {
                    _currentCountry.apeHordeMoving = false;
                }
                if (value != null)
                {
                    value.apeHordeMoving = true;
                }
            }
            if (type == EVehicleType.ZombieHorde && _currentCountry != null)
            {
                _currentCountry.numHordesFrom--;
            }
            _currentCountry = value;
            if (type == EVehicleType.ZombieHorde && _currentCountry != null)
            {
                _currentCountry.numHordesFrom++;
            }
        }
    }

    public Country source;
    public Country destination;
    public Country lastHordeCountry; // previous country visited, may be null if none

    public float overrideFlightSpeed = -1.0f;

    public float travelStart;
    public float circleRadius;
    public float droneAttackTimer;

    public bool hiddenInfected = false;
    public float travelProgress;

    /// <summary>
    /// Falls linearly from 1 at the start of the trip to 0.5 at the end, so a progress of 0.5 gives
    /// 0.75; values outside 0 to 1 take the end values.
    /// </summary>
    private float ComputeVampireSpeed(float travelled)
    {
        const float startMult = 1f;
        const float endMult = 0.5f;

        const float startProg = 0f;
        const float endProg = 1f;

        if (travelled <= 0f)
        {
            return startMult;
        }

        if (travelled >= 1f)
        {
            return endMult;
        }

        var prog = Mathf.Clamp((travelled - startProg) / (endProg - startProg), 0f, 1f);
        var mult = Mathf.Lerp(startMult, endMult, prog);

        return mult;
    }

    public float hordeSpeed
    {
        get
        {
            // Any positive override wins over every sub type; the default of -1 leaves it off.
            if (overrideFlightSpeed > 0f)
            {
                return overrideFlightSpeed;
            }

            float baseSpeed = 0f;
            int num = 0;
            if (subType == EVehicleSubType.VampireHordeSlow)
            {
                var dis = actingDisease;
                var vamp = dis.GetVampire(vampireID);
                // The disease speed is floored at 0.5 before the health and fly-faster factors are
                // applied, and the result is then scaled by ComputeVampireSpeed.
                baseSpeed = Mathf.Max(0.5f, actingDisease.hordeSpeed);
                if (dis.vampMoreHealthFasterFlight > 0f)
                {
                    var healthProp = (vamp.vampireHealth / vamp.vampireHealthMax);
                    var healthMin = baseSpeed * 0.4f * dis.vampMoreHealthFasterFlight;
                    var healthMax = baseSpeed * 1.4f * dis.vampMoreHealthFasterFlight;
                    // With base 2, vampMoreHealthFasterFlight 1 and health 50 of 100, the range is
                    // 0.8 to 2.8 and the speed is 1.8; Mathf.Lerp clamps the health fraction to
                    // 0..1.
                    baseSpeed = Mathf.Lerp(healthMin, healthMax, healthProp);
                }
                if (dis.vampFlyFasterLoseHealth > 0f)
                {
                    baseSpeed *= 1.5f * dis.vampFlyFasterLoseHealth;
                }
                return baseSpeed * ComputeVampireSpeed(travelProgress);
            }
            else if (subType == EVehicleSubType.VampireHordeFast)
            {
                // Fast vampire movement ignores disease speed and progress and uses a fixed 10000.
                return 100f * 100f;
            }
            else if (subType == EVehicleSubType.ApeHorde || subType == EVehicleSubType.ApeHordeNoColony)
            {
                if (apes != null)
                {
                    for (int i = 0; i < apes.Length; ++i)
                    {
                        if (apes[i] > 0)
                        {
                            // Only diseases with apes aboard count, each floored at 0.5, so
                            // carried speeds of 0.2 and 1.0 average to 0.75.
                            baseSpeed += Mathf.Max(0.5f, World.instance.GetDisease(i).apeHordeSpeed);
                            num += 1;
                        }
                    }
                }
            }
            else
            {
                if (zombies != null)
                {
                    for (int i = 0; i < zombies.Length; ++i)
                    {
                        if (zombies[i] > 0)
                        {
                            num += 1;
                            baseSpeed += Mathf.Max(0.5f, World.instance.GetDisease(i).hordeSpeed);
                        }
                    }
                }
            }
            // A horde with no positive count, or with null arrays, returns 0 rather than dividing
            // by zero.
            if (num > 0)
            {
                baseSpeed /= num;
                return baseSpeed;
            }
            return 0f;
        }
    }

    public float hordeWaterSpeed
    {
        get
        {
            float baseSpeed = 0f;
            int num = 0;
            // Vampire sub types report a water speed of 1. The others average disease water speeds
            // without the 0.5 floor used on land, and no override applies here.
            if (subType == EVehicleSubType.VampireHordeSlow || subType == EVehicleSubType.VampireHordeFast)
            {
                return 1f;
            }
            else if (subType == EVehicleSubType.ApeHorde || subType == EVehicleSubType.ApeHordeNoColony)
            {
                if (apes != null)
                {
                    for (int i = 0; i < apes.Length; ++i)
                    {
                        if (apes[i] > 0)
                        {
                            num += 1;
                            baseSpeed += World.instance.GetDisease(i).hordeWaterSpeed;

                        }
                    }
                }
            }
            else
            {
                if (zombies != null)
                {
                    for (int i = 0; i < zombies.Length; ++i)
                    {
                        if (zombies[i] > 0)
                        {
                            num += 1;
                            baseSpeed += World.instance.GetDisease(i).hordeWaterSpeed;
                        }
                    }
                }
            }
            if (num > 0)
            {
                baseSpeed /= num;
                return baseSpeed;
            }
            return 0f;
        }
    }

    public static void ResetCounter(int to = 0)
    {
        idCounter = to;
    }

    public static int GetCounter()
    {
        return idCounter;
    }

    /// <summary>
    /// Private so that instances come through Create, which also sets the random delay.
    /// </summary>
    private Vehicle()
    {
        id = ++idCounter;
    }

    public bool CheckColonyInRange(Country c)
    {
        if (c.hasApeColony && c.apeColonyPosition.HasValue && currentPosition.HasValue)
        {
            // The colony range is half the scaled radius, and squared lengths avoid a square root;
            // a colony exactly on the edge is out of range because the test is strictly less than.
            float colonyRange = circleRadius * BASE_SPEED_MULTIPLIER / 2f;
            if ((c.apeColonyPosition.Value - currentPosition.Value).sqrMagnitude < (colonyRange * colonyRange))
            {
                return true;
            }
        }
        return false;
    }

    public bool CheckHordeInRange(Country c, out Vehicle horde)
    {
        // horde keeps whatever the world returns for the country even when the method returns
        // false, so the return value, not the out value, tells whether a horde is in range.
        horde = World.instance.GetHordeFromCountry(c);
        if (horde != null && horde.currentPosition.HasValue && currentPosition.HasValue)
        {
            float hordeRange = circleRadius * BASE_SPEED_MULTIPLIER;
            // Distance is measured from currentPosition, which the guard checks.
            if ((horde.currentPosition.Value - currentPosition.Value).sqrMagnitude < (hordeRange * hordeRange))
            {
                return true;
            }
        }
        return false;
    }

    public void AddInfected(Disease d, int number)
    {
        // The array is rebuilt when it is missing or shorter than the disease count, so any d.id
        // below that count fits; a rebuilt array starts at zero.
        if (infected == null || infected.Length < World.instance.diseases.Count)
        {
            infected = new int[World.instance.diseases.Count];
        }

        infected[d.id] = number;
        infectedTotal += number;
    }


    public void AddZombies(Disease d, long number)
    {
        if (zombies == null || zombies.Length < World.instance.diseases.Count)
        {
            zombies = new long[World.instance.diseases.Count];
        }

        zombies[d.id] = number;
        zombieTotal += number;
    }

    public void AddVampire(Vampire v)
    {
        vampireID = v.id;
    }

    /// <summary>
    /// Each of the four ape arrays is sized on its own, and the stashed count for the disease
    /// restarts at 0.
    /// </summary>
    public void AddApes(Disease d, long number, float dead, float ratio)
    {
        if (apes == null || apes.Length < World.instance.diseases.Count)
        {
            apes = new long[World.instance.diseases.Count];
        }

        if (apesEnteringDead == null || apesEnteringDead.Length < World.instance.diseases.Count)
        {
            apesEnteringDead = new float[World.instance.diseases.Count];
        }

        if (apesHordeRatio == null || apesHordeRatio.Length < World.instance.diseases.Count)
        {
            apesHordeRatio = new float[World.instance.diseases.Count];
        }

        if (apesStashed == null || apesStashed.Length < World.instance.diseases.Count)
        {
            apesStashed = new long[World.instance.diseases.Count];
        }

        apes[d.id] = number;
        apesEnteringDead[d.id] = dead;
        apesHordeRatio[d.id] = ratio;
        apesStashed[d.id] = 0;
        apeTotal += number;
    }

    public static Vehicle Create()
    {
        Vehicle v = null;
        // A pooled vehicle has the fields below reset. currentCountry is cleared through the
        // setter while type and subType still hold their old values, and those values decide which
        // counters it touches.
        if (recycle.Count > 0)
        {
            v = recycle[0];
            recycle.RemoveAt(0);
            v.actingDisease = null;
            v.currentPosition = null;
            v.sourcePosition = null;
            v.destinationPosition = null;
            v.source = null;
            v.currentCountry = null;
            v.destination = null;
            v.lastHordeCountry = null;
            v.infected = null;
            v.zombies = null;
            v.apes = null;
            v.apesHordeRatio = null;
            v.apesEnteringDead = null;
            v.apesStashed = null;
            v.infectedTotal = 0;
            v.zombieTotal = 0;
            v.apeTotal = 0;
            v.vampireID = 0;
            v.type = EVehicleType.Airplane;
            v.subType = EVehicleSubType.Normal;
            v.travelStart = 0f;
            v.droneAttackTimer = 0f;
            v.overrideFlightSpeed = -1.0f;
            // Recycled vehicles still take a fresh id, so ids keep rising until ResetCounter
            // rewinds the counter.
            v.id = ++idCounter;
        }
        else
        {
            v = new Vehicle();
        }
        // Both paths get a new delay from ModelUtils.FloatRand between 0 and 3.5.
        v.delay = ModelUtils.FloatRand(0.0f, 3.5f);
        return v;
    }

    public void Destroy()
    {
        // Clearing through the property releases the country's zombie horde count or ape horde
        // flag, whichever this vehicle's type touches, before the object is pooled.
        this.currentCountry = null;
        recycle.Add(this);
    }

    public void SetHiddenInfectedVehicle(bool b)
    {
        hiddenInfected = b;
    }

    public void SetRoute(Country s, Country d)
    {
        // Assigned through the property so the source country's counters update; this overload
        // leaves the old positions as they were.
        currentCountry = s;
        source = s;
        destination = d;
    }

    public void SetRoute(Country s, Country d, Vector3 sourcePos, Vector3 endPos)
    {
        currentCountry = s;
        source = s;
        destination = d;
        this.currentPosition = sourcePos;
        this.sourcePosition = sourcePos;
        this.destinationPosition = endPos;
    }

    public void SetTargetingPath(Country s, Country d, Vector3 sourcePos, Vector3 endPos, float radius, float attackDuration)
    {
        currentCountry = s;
        source = s;
        destination = d;
        this.currentPosition = sourcePos;
        this.sourcePosition = sourcePos;
        this.destinationPosition = endPos;
        // Among these methods, only this one sets circleRadius, which feeds both range checks
        // through BASE_SPEED_MULTIPLIER.
        this.circleRadius = radius;
        this.droneAttackTimer = attackDuration;

    }

    // Object pool
    public static List<Vehicle> recycle = new List<Vehicle>();
}
