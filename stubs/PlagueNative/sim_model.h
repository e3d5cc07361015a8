/* Replacement for the game's native simulation library: the day model shared by the single
 * player library (PlagueExternal.c, float records) and the multiplayer one (PlagueExternalMP.c,
 * double records). It works on the records of records.h in place; nothing is kept between calls
 * but what the records hold.
 *
 * The includer defines DREC, CREC and LREC (disease, country and local disease record types),
 * rnd(lo, hi) and rndi(lo, hi) (the game's random numbers, upper bound inclusive for rndi), and
 * MODEL_SP_MODES when the records carry the cure and vampire modes' fields (single player), and
 * the hooks for values only one record family carries:
 *   M_LOCAL_PRIORITY_MULT(d), M_GLOBAL_PRIORITY_MULT(d)  outbreak priority multipliers
 *   M_SHIELD(d), M_SHIELD_DECAY(d, keep)                 public order shield and its decay
 *   M_MIN_ALLOCATION(d), M_RESEARCH_FLOOR(d, ld)         research allocation floor, public order floor
 *   M_BORDER_ENHANCE(d)                                  closed border spread enhance (>= 1 counts)
 *   M_DRIFT_MULTI(d)                                     cost share per level of genetic drift
 *   M_FAKE_NEWS_STARTED(d), M_FAKE_NEWS_DROP(d)          misinformation mode switch and drop rate
 *   M_VAMP_RAGE(d)                                       extra casualties of a feeding vampire
 *
 * Cross-border spread is not done here: the game's managed code moves infection along air, sea
 * and land routes (LocalDisease.GameUpdate) and the country records carry no neighbours. A day
 * here is: begin_day (stats climb towards their maximum, mutation), prepare_totals (per-turn
 * sums cleared), country_update for every country (local rates, people moved between the
 * population groups, overrides consumed, sums gathered), post_country (world shares, priority,
 * awareness, noticing) and post_local (cure research, requirement, cure flag, DNA). */
#include <math.h>
#include <stdint.h>

enum { DT_NECROA = 8, DT_VAMPIRE = 10, DT_FAKE_NEWS = 12, DT_CURE = 14 };
enum { VS_NONE, VS_KNOWLEDGE, VS_KNOWLEDGE_FULL, VS_DEVELOPMENT, VS_MANUFACTURE, VS_READY, VS_RELEASE };
enum { CASTLE_ALIVE = 1 };
enum { CHEAT_TURBO = 3, FLAG_CHEAT_THE_AVENGERS = 1 << 5 };
enum { APE_LAB_ACTIVE = 2 };
enum { MODE_STANDARD, MODE_CURE, MODE_VAMPIRE };

/* People infected per infected person per day at infectiousness 100 and full density. */
#define GROWTH 12.0
/* Apes infected per day by one infected ape at ape infectiousness 1, and the share of the healthy
 * apes infected per day at cross-species infectiousness 1 where every person is infected. */
#define APE_GROWTH 0.2
/* Share of the infected who die per day at lethality 100. */
#define DEATH_RATE 0.15
/* Share of the infected who get well per day in cure mode (about a fortnight of illness). */
#define RECOVERY_RATE 0.07
/* A budget point at full allocation researches this share of the base requirement per day, so a
 * world medical budget of 10 cures a disease in about a year. */
#define RESEARCH_SHARE (1.0 / 3650.0)

static double clampd(double v, double lo, double hi) { return v < lo ? lo : (v > hi ? hi : v); }
static int64_t min64(int64_t a, int64_t b) { return a < b ? a : b; }
static int64_t max64(int64_t a, int64_t b) { return a > b ? a : b; }

/* ------------------------------------------------------------------ population groups */
/* The same pools and rules as Country.TransferPopulation: a fractional amount moves one more
 * person with that chance, a source that runs short moves what it has, and the unmoved part is
 * returned. Removing healthy people takes the susceptible first when the country is split. The
 * country's apes are three more pools. */
enum { P_NONE, P_HEALTHY, P_SUSCEPTIBLE, P_INFECTED, P_DEAD, P_ZOMBIE, P_APE_HEALTHY, P_APE_INFECTED, P_APE_DEAD };

static int64_t infected_of(const LREC *ld) { return ld->_controlledInfected + ld->uncontrolledInfected; }
static int immunity_split(const CREC *c) { return c->healthyPopulationImmune > 0 || c->healthyPopulationSusceptible > 0; }

static int64_t pool_available(const CREC *c, const LREC *ld, int pool)
{
    switch (pool) {
    case P_HEALTHY: return c->healthyPopulation;
    case P_SUSCEPTIBLE:
        return immunity_split(c) ? min64((int64_t)c->healthyPopulationSusceptible, c->healthyPopulation) : c->healthyPopulation;
    case P_INFECTED: return infected_of(ld);
    case P_DEAD: return c->deadPopulation;
    case P_ZOMBIE: return ld->zombie;
    case P_APE_HEALTHY: return ld->apeHealthyPopulation;
    case P_APE_INFECTED: return ld->apeInfectedPopulation;
    case P_APE_DEAD: return ld->apeDeadPopulation;
    }
    return 0;
}

static void pool_remove(CREC *c, LREC *ld, int pool, int64_t n)
{
    switch (pool) {
    case P_HEALTHY:
        c->healthyPopulation -= n;
        if (immunity_split(c)) {
            double fromSusceptible = fmin((double)n, c->healthyPopulationSusceptible);
            c->healthyPopulationSusceptible -= fromSusceptible;
            c->healthyPopulationImmune = fmax(0.0, c->healthyPopulationImmune - ((double)n - fromSusceptible));
        }
        break;
    case P_SUSCEPTIBLE:
        c->healthyPopulation -= n;
        if (immunity_split(c)) c->healthyPopulationSusceptible -= (double)n;
        break;
    case P_INFECTED: {
        int64_t fromControlled = min64(n, max64(0, ld->_controlledInfected));
        ld->_controlledInfected -= fromControlled;
        ld->uncontrolledInfected -= n - fromControlled;
        break;
    }
    case P_DEAD:
        c->deadPopulation -= n;
        ld->killedPopulation = max64(0, ld->killedPopulation - n);
        break;
    case P_ZOMBIE: ld->zombie -= n; break;
    case P_APE_HEALTHY: ld->apeHealthyPopulation -= n; break;
    case P_APE_INFECTED: ld->apeInfectedPopulation -= n; break;
    case P_APE_DEAD: ld->apeDeadPopulation -= n; break;
    }
}

static void pool_add(CREC *c, LREC *ld, int pool, int64_t n, int from)
{
    switch (pool) {
    case P_HEALTHY:
    case P_SUSCEPTIBLE:
        c->healthyPopulation += n;
        if (immunity_split(c)) c->healthyPopulationSusceptible += (double)n;
        if (from == P_INFECTED) c->healthyRecoveredPopulation += n;
        break;
    case P_INFECTED: ld->_controlledInfected += n; break;
    case P_DEAD:
        c->deadPopulation += n;
        ld->killedPopulation += n;
        break;
    case P_ZOMBIE: ld->zombie += n; break;
    case P_APE_HEALTHY: ld->apeHealthyPopulation += n; break;
    case P_APE_INFECTED: ld->apeInfectedPopulation += n; break;
    case P_APE_DEAD: ld->apeDeadPopulation += n; break;
    }
}

static double transfer(CREC *c, LREC *ld, double amount, int from, int to)
{
    if (!(amount > 0) || isinf(amount) || from == to) return 0;
    double whole = floor(amount);
    int64_t wanted = (int64_t)fmin(whole, (double)(INT64_MAX / 4));
    if (amount > whole && rnd(0, 1) < amount - whole) wanted++;
    if (wanted <= 0) return 0;
    int64_t moved = wanted;
    if (from != P_NONE) {
        moved = min64(wanted, max64(0, pool_available(c, ld, from)));
        pool_remove(c, ld, from, moved);
    }
    if (to != P_NONE) pool_add(c, ld, to, moved, from);
    return (double)(wanted - moved);
}

/* ------------------------------------------------------------------ the disease's day */
#define GROW(cur, max, top, bottom) do { \
        if ((max) > (cur)) { \
            (cur) += fmax((top) * rnd(0, 1) * ((max) - (cur)), (bottom)); \
            if ((cur) > (max)) (cur) = (max); \
        } else if ((cur) > (max)) (cur) = (max); \
    } while (0)

/* Infectiousness, severity and lethality climb a random share of the way to their maximum (the
 * sum of the evolved traits), at least by the bottom value; lethality waits out a delay. The
 * mutation counter fills with the healthy share and trips the mutation flag. */
static void begin_day(DREC *d)
{
    d->mutationCounter += rndi(1, 5) * (d->mutation * 0.4) * (d->globalHealthyPercent + d->globalInfectedPercent * 0.1);
    if (d->mutationCounter < 0) d->mutationCounter = 0;
    if (d->mutationTrigger > 0 && d->mutationCounter >= d->mutationTrigger) {
        d->_mutatedThisTurn = 1;
        d->mutationCounter -= d->mutationTrigger;
    }
    GROW(d->globalInfectiousness, d->globalInfectiousnessMax, d->globalInfectiousnessTopMultipler, d->globalInfectiousnessBottomValue);
    GROW(d->globalSeverity, d->globalSeverityMax, d->globalSeverityTopMultipler, d->globalSeverityBottomValue);
    if (d->lethalityDelayTurns > 0) d->lethalityDelayTurns--;
    else GROW(d->globalLethality, d->globalLethalityMax, d->globalLethalityTopMultipler, d->globalLethalityBottomValue);
    d->globalSeverityPlusLethality = d->globalSeverity + d->globalLethality;
}

static void prepare_totals(DREC *d)
{
    d->totalInfected = d->totalControlledInfected = d->totalDead = d->totalKilled = 0;
    d->totalZombie = d->totalHealthy = d->totalUninfected = 0;
    d->infectedThisTurn = d->deadThisTurn = d->zombiesThisTurn = d->infectedApesThisTurn = 0;
    d->apeTotalHealthy = d->apeTotalInfected = d->apeTotalDead = 0;
    d->globalPriority = 0;
    d->globalCureResearchThisTurn = 0;
    d->cureResearchAllocationAverage = d->publicOrderAverage = 0;
    d->totalFlaskBroken = d->totalFlaskResearched = d->totalFlaskEmpty = 0;
}

/* ------------------------------------------------------------------ one country */
/* Shares, border value, flags, the local stats (weighted by how well the disease suits the
 * country's climate and wealth), local priority and public order. countryInfected counts every
 * disease's controlled infected in the country. */
static void local_rates(DREC *d, CREC *c, LREC *ld, int64_t countryInfected)
{
    double orig = c->originalPopulation > 0 ? (double)c->originalPopulation : 1.0;
    int64_t infected = infected_of(ld);

    if (c->_borderStatus) ld->borderStatusValue = 1;
    else ld->borderStatusValue = M_BORDER_ENHANCE(d) >= 1 ? 0.6 * M_BORDER_ENHANCE(d) : 0.05;
    ld->_isSuperCureCountry = d->superCureCountryNumber == c->countryNumber;
    ld->_isNexus = d->nexusCountryNumber == c->countryNumber;
    ld->countryNumber = c->countryNumber;
    ld->originalPopulation = c->originalPopulation;

    c->deadPercent = ld->deadPercent = c->deadPopulation / orig;
    ld->infectedPercent = infected / orig;
    c->infectedPercent = countryInfected / orig;
    c->zombiePercent = ld->zombiePercent = ld->zombie / orig;
    c->healthyPercent = clampd(c->healthyPopulation / orig, 0, 1);
    c->healthyRecoveredPercent = c->healthyRecoveredPopulation / orig;
    ld->healthyImmunePercent = c->healthyPopulationImmune / orig;
    ld->healthySusceptiblePercent = c->healthyPopulationSusceptible / orig;
    ld->localInfectedPercent = ld->infectedPercent;

    /* Wealthy weighs 2, poverty 1, humid 10, the others 3. A trait of 0 leaves the disease at 60%
     * in such a country, 0.4 brings it to full strength. */
    double weight = 0, suit = 0;
#define TRAIT(flag, value, w) if (c->flag) { weight += (w); suit += (0.6 + (value)) * (w); }
    TRAIT(_wealthy, d->wealthy, 2) TRAIT(_poverty, d->poverty, 1) TRAIT(_urban, d->urban, 3)
    TRAIT(_rural, d->rural, 3) TRAIT(_hot, d->hot, 3) TRAIT(_cold, d->cold, 3)
    TRAIT(_humid, d->humid, 10) TRAIT(_arid, d->arid, 3)
#undef TRAIT
    double climate = weight > 0 ? fmax(0.05, suit / weight) : 1.0;

    ld->localInfectiousness = 0;
    if (d->globalInfectiousness > 0)
        ld->localInfectiousness = fmax(0.05, (d->globalInfectiousness + c->govLocalInfectiousness) * climate);
    ld->localSeverity = fmax(0.0, d->globalSeverity + c->govLocalSeverity);
    ld->localLethality = fmax(0.0, d->globalLethality + c->govLocalLethality);
    ld->localCorpseTransmission = d->corpseTransmission + c->govLocalCorpseTransmission;

    /* Priority: the infected share weighted by how visible the symptoms are, plus the dead share. */
    double sev = ld->localSeverity;
    double interaction = infected > 10 ? sev * sev / 100000.0 : 0;
    double element = sev / (30.0 + sev);
    double seen = ld->infectedPercent * 1.5 * element * element + interaction;
    double dead = ld->deadPercent * 3.0 / (0.3 + ld->deadPercent);
    ld->localPriority = floor(fmin(200.0, ld->localBonusPriority + c->importance * (seen + dead) * (96.0 + d->difficultyVariable) * M_LOCAL_PRIORITY_MULT(d)));
    ld->localPriorityCounter = ld->localPriority > 0 ? ld->localPriorityCounter + 1 : 0;
}

/* Public order damage of one local disease: as SPLocalDisease.GetPublicOrderEffect. */
static double public_order_effect(const LREC *ld)
{
    double s = ld->localSeverity / 135.0;
    return ld->infectedPercent * 2.0 / (0.5 + ld->infectedPercent) * s * s + ld->deadPercent;
}

static double public_order_from(double damage, const CREC *c, double difficultyVariable)
{
    return clampd(1.0 - fmax(0.0, damage) + c->govPublicOrder * c->importance + difficultyVariable / 100.0, 0, 1);
}

/* Research in a country once the disease is noticed: the allocation climbs with awareness
 * (government actions add to it as well), and the budget spent is limited by public order. */
static void local_research(DREC *d, CREC *c, LREC *ld, double minAllocation)
{
    ld->localCureResearch = 0;
    if (!d->_diseaseNoticed) return;
    ld->cureResearchAllocation = fmin(1.0, ld->cureResearchAllocation + 0.01 + 0.04 * d->globalAwareness);
    double use = fmax(ld->cureResearchAllocation, ld->cureResearchAllocation * 0.5 + minAllocation);
    double order = fmax((double)c->publicOrder, M_RESEARCH_FLOOR(d, ld));
    double unit = fmax(1.0, d->cureRequirementBase * (d->cureBaseMultiplier > 0 ? d->cureBaseMultiplier : 1)) * RESEARCH_SHARE;
    ld->localCureResearch = c->medicalBudget * use * order * unit;
}

/* The apes of a country that has any: they catch the disease from its infected people
 * (cross-species infectiousness) and from each other (ape infectiousness), and the infected die of
 * the ape lethality; the shares are of all its apes, the dead included. */
static void move_apes(DREC *d, CREC *c, LREC *ld)
{
    double apes = (double)(ld->apeHealthyPopulation + ld->apeInfectedPopulation + ld->apeDeadPopulation);
    ld->apeH2I = ld->apeI2D = ld->apeH2D = 0;
    if (apes < 0.5) return;
    double healthy = (double)ld->apeHealthyPopulation, infected = (double)ld->apeInfectedPopulation;
    ld->localApeInfectiousness = d->apeInfectiousness;
    ld->localApeLethality = d->apeLethality;
    double chance = d->apeXSpeciesInfectiousness * ld->infectedPercent + ld->localApeInfectiousness * infected / apes;
    ld->apeH2I = fmin(healthy, healthy * fmax(0.0, chance) * APE_GROWTH * rnd(0.5, 1.5));
    ld->apeI2D = infected * fmax(0.0, ld->localApeLethality) / 100.0 * DEATH_RATE * rnd(0.5, 1.5);
    transfer(c, ld, ld->apeH2I, P_APE_HEALTHY, P_APE_INFECTED);
    transfer(c, ld, ld->apeI2D, P_APE_INFECTED, P_APE_DEAD);
    ld->apeHealthyPercent = ld->apeHealthyPopulation / apes;
    ld->apeInfectedPercent = ld->apeInfectedPopulation / apes;
    ld->apeDeadPercent = ld->apeDeadPopulation / apes;
    ld->apeTotalAlivePopulation = ld->apeHealthyPopulation + ld->apeInfectedPopulation;
}

/* The day's movements between the population groups. Flows are worked out from the morning's
 * numbers and kept in the record (H2I, I2D, ...); the *Override amounts other code queued are
 * added to them and then cleared. Returns how many healthy people fell ill. */
static int64_t move_people(DREC *d, CREC *c, LREC *ld, int mode)
{
    double orig = c->originalPopulation > 0 ? (double)c->originalPopulation : 1.0;
    double infected = (double)infected_of(ld);
    double healthy = (double)c->healthyPopulation;
    int fakeNews = d->diseaseType == DT_FAKE_NEWS;
    int healthyPool = immunity_split(c) ? P_SUSCEPTIBLE : P_HEALTHY;
    double susceptible = (double)pool_available(c, ld, healthyPool);

    ld->H2I = ld->I2D = ld->H2D = ld->H2Z = ld->I2Z = ld->D2Z = ld->Z2D = 0;

    /* New infections: contacts grow with the density of the living and with corpses that still
     * carry the disease; only the not yet infected can catch it. */
    double infectiousness = ld->localInfectiousness / 100.0;
    double density = c->basePopulationDensity * (healthy + infected) / orig;
    double corpses = fmax(0.0, ld->localCorpseTransmission * c->deadPopulation / orig);
    double chance = (infectiousness * density + infectiousness * corpses) * c->genericLocalConditionMod;
#ifdef MODEL_SP_MODES
    if (mode == MODE_CURE) chance *= 1.0 - clampd(ld->localInfectivityReductionPerc, 0, 0.95);
#endif
    if (fakeNews && !M_FAKE_NEWS_STARTED(d)) chance = 0;
    ld->H2I = fmin(susceptible, infected * chance * GROWTH * rnd(0.5, 1.5) * susceptible / orig);
    if (d->_cureFlag) ld->H2I *= 1.0 - clampd(ld->cureRollout, 0, 1);

    /* Deaths by lethality; in cure mode more die where the sick overflow the hospitals. */
    double lethal = ld->localLethality / 100.0 * DEATH_RATE * rnd(0.5, 1.5) + ld->I2DAdditional;
#ifdef MODEL_SP_MODES
    if (mode == MODE_CURE) {
        double capacity = ld->actualMedicalCapacity > 0 ? ld->actualMedicalCapacity : 0.001 * fmax(0.1, (double)c->medicalBudget);
        ld->capacityOverload = fmax(0.0, ld->infectedPercent / capacity - 1.0);
        ld->overflowLocalLethality = ld->capacityOverload / (1.0 + ld->capacityOverload);
        lethal *= 1.0 + 2.0 * ld->overflowLocalLethality;
    }
#endif
    ld->I2D = infected * lethal;
    if (fakeNews) {
        /* Believers who learn the truth count as the dead of this mode; the truth spreads with
         * the cure campaign. */
        ld->I2D = infected * (d->cureCompletePercent * 0.05 + M_FAKE_NEWS_DROP(d) / 100.0) * rnd(0.5, 1.5);
    }

#ifdef MODEL_SP_MODES
    if (mode == MODE_VAMPIRE) {
        /* A feeding vampire (blood rage) kills in its country and stirs the people up. */
        if (ld->consumeFlag > 0) {
            ld->H2D = healthy * 0.001 * (1.0 + M_VAMP_RAGE(d)) * rnd(0.5, 1.5);
            ld->localVampireActivity += 1;
        } else {
            ld->localVampireActivity *= 0.95;
        }
        if (ld->castleState == CASTLE_ALIVE) ld->localVampireActivity += 0.1;
        ld->H2D += healthy * ld->H2DAdditional;
    }
#endif

    if (d->diseaseType == DT_NECROA && (d->_zday || d->_zdayDone)) {
        /* After Z day a share of the dying rise again; zombies bite the healthy and decay. */
        double zombies = (double)ld->zombie;
        double decay = d->zombieDecay * d->zombieDecayTechMultiplier * d->globalZombieDecayMultiplier
            * (ld->localZombieDecayMultiplier > 0 ? ld->localZombieDecayMultiplier : 1.0);
        ld->I2Z = ld->I2D * clampd(d->zombieConversionMod, 0, 1);
        ld->I2D -= ld->I2Z;
        ld->H2Z = zombies * d->zombieInfect * 10.0 * healthy / orig / fmax(0.1, (double)c->localHumanCombatStrength);
        ld->Z2D = zombies * decay;
    }

    double notSpread = transfer(c, ld, ld->H2I + ld->infectedPopulationOverride, healthyPool, P_INFECTED);
    int64_t spread = (int64_t)(ld->H2I + ld->infectedPopulationOverride - notSpread);

    double recovered = 0;
    if (mode == MODE_CURE) recovered = infected * RECOVERY_RATE * rnd(0.5, 1.5);
    if (d->_cureFlag) {
        ld->cureRollout = fmin(1.0, ld->cureRollout + 0.02 + 0.08 * c->publicOrder);
        recovered += infected * ld->cureRollout * 0.3;
    }
    transfer(c, ld, recovered, P_INFECTED, P_HEALTHY);

    /* Deaths the infected cannot supply come from the healthy, as the game's own rule has it. */
    double shortfall = transfer(c, ld, ld->I2D + ld->deadPopulationOverride, P_INFECTED, P_DEAD);
    if (shortfall > 0) transfer(c, ld, shortfall, P_HEALTHY, P_DEAD);
    if (fakeNews && M_FAKE_NEWS_STARTED(d))
        transfer(c, ld, c->deadPopulation * infectiousness * 0.2 * rnd(0.5, 1.5), P_DEAD, P_INFECTED);

    if (ld->Z2DOverride < 0) ld->Z2DOverride = 0;
    transfer(c, ld, ld->D2Z + ld->D2ZOverride, P_DEAD, P_ZOMBIE);
    transfer(c, ld, ld->I2Z + ld->I2ZOverride, P_INFECTED, P_ZOMBIE);
    transfer(c, ld, ld->H2Z + ld->H2ZOverride, P_HEALTHY, P_ZOMBIE);
    transfer(c, ld, ld->Z2D + ld->Z2DOverride, P_ZOMBIE, P_DEAD);
    transfer(c, ld, ld->H2D + ld->H2DOverride, P_HEALTHY, P_DEAD);
    ld->infectedPopulationOverride = ld->deadPopulationOverride = 0;
    ld->D2ZOverride = ld->I2ZOverride = ld->H2ZOverride = ld->Z2DOverride = ld->H2DOverride = 0;
    move_apes(d, c, ld);
    return spread;
}

/* The country's share of the day's changes and of the world totals. */
static void account(DREC *d, CREC *c, LREC *ld, int64_t spread)
{
    int64_t infected = infected_of(ld);
    if (spread >= 0 && spread < infected - ld->prevInfected) spread = infected - ld->prevInfected;
    d->infectedThisTurn += spread;
    d->deadThisTurn += ld->killedPopulation - ld->prevKilled;
    d->zombiesThisTurn += ld->zombie - ld->prevZombie;
    d->infectedApesThisTurn += ld->apeInfectedPopulation - ld->prevInfectedApes;
    ld->prevInfected = infected;
    ld->prevKilled = ld->killedPopulation;
    ld->prevZombie = ld->zombie;
    ld->prevInfectedApes = ld->apeInfectedPopulation;

    ld->uninfectedPopulation = c->originalPopulation - (infected + ld->zombie + c->deadPopulation);
    d->totalDead += c->deadPopulation;
    d->totalKilled += ld->killedPopulation;
    d->totalControlledInfected += ld->_controlledInfected;
    d->totalInfected += infected;
    d->totalZombie += ld->zombie;
    d->totalHealthy += c->healthyPopulation;
    d->totalUninfected += ld->uninfectedPopulation;
    d->apeTotalHealthy += ld->apeHealthyPopulation;
    d->apeTotalInfected += ld->apeInfectedPopulation;
    d->apeTotalDead += ld->apeDeadPopulation;

    d->globalPriority += ld->localPriority / M_LOCAL_PRIORITY_MULT(d) * c->importance * 1.1;
    d->globalCureResearchThisTurn += ld->localCureResearch;
    d->cureResearchAllocationAverage += ld->cureResearchAllocation;
    d->publicOrderAverage += c->publicOrder;
    d->totalFlaskBroken += ld->flaskBroken;
    d->totalFlaskResearched += ld->flaskResearched;
    d->totalFlaskEmpty += ld->flaskEmpty;
    if (ld->localPriorityCounter > 3) d->priorityCounter = 1;
}

/* ------------------------------------------------------------------ the world */
/* World shares, averages and the global priority (the mean local priority with a bonus for the
 * number of infected countries once anything is seen). The disease is noticed once it has any
 * priority or has killed; awareness then climbs towards priority / 50. */
static void post_country(DREC *d, int countryCount, int64_t totalPop)
{
    if (countryCount < 1) countryCount = 1;
    if (totalPop > 0) {
        double pop = (double)totalPop;
        d->globalInfectedPercent = d->totalInfected / pop;
        d->globalDeadPercent = d->totalDead / pop;
        d->globalHealthyPercent = d->totalHealthy / pop;
        d->globalUninfectedPercent = d->totalUninfected / pop;
        d->globalKilledPercent = d->totalKilled / pop;
        d->globalZombiePercent = d->totalZombie / pop;
    } else {
        d->globalInfectedPercent = d->globalDeadPercent = d->globalHealthyPercent = 0;
        d->globalUninfectedPercent = d->globalKilledPercent = d->globalZombiePercent = 0;
    }
    double apes = d->apeTotalHealthy + d->apeTotalInfected + d->apeTotalDead;
    d->apeTotalHealthyPercent = apes > 0 ? d->apeTotalHealthy / apes : 0;
    d->apeTotalInfectedPercent = apes > 0 ? d->apeTotalInfected / apes : 0;
    d->apeTotalDeadPercent = apes > 0 ? d->apeTotalDead / apes : 0;
    double mean = d->globalPriority / countryCount;
    double priority = d->bonusPriority;
    if (mean > 0) priority += d->infectedCountryCount + mean * M_GLOBAL_PRIORITY_MULT(d);
    d->globalPriority = floor(fmin(200.0, priority));
    d->cureResearchAllocationAverage /= countryCount;
    d->publicOrderAverage /= countryCount;

    if (d->globalPriority > 0 || d->totalDead > 0) d->_diseaseNoticed = 1;
    if (d->_diseaseNoticed) {
        double target = fmin(1.0, d->globalPriority / 50.0);
        if (target > d->globalAwareness) d->globalAwareness += (target - d->globalAwareness) * 0.25;
        if (d->globalAwareness > 0 && rndi(0, 100) < 1 + d->difficulty) d->bonusPriority += 1;
    }
}

/* Cure research of the day joins the total (and, through the inefficiency multiplier, the
 * requirement); the cure is complete once the total meets the requirement. */
static void add_research(DREC *d, double factor, int recomputeRequirement)
{
    double added = fmax(0.0, d->globalCureResearchThisTurn * factor);
    d->globalCureResearchThisTurn = added;
    d->globalCureResearch += added;
    d->researchInefficiency += added * d->researchInefficiencyMultiplier;
    if (recomputeRequirement)
        d->cureRequirements = fmax(1.0, d->cureRequirementBase * d->cureBaseMultiplier + d->researchInefficiency);
    d->cureCompletePercent = d->cureRequirements > 0 ? clampd(d->globalCureResearch / d->cureRequirements, 0, 1) : 0;
    if (!d->_cureFlagOverride && d->globalCureResearch > 0 && d->globalCureResearch >= d->cureRequirements)
        d->_cureFlag = 1;
}

/* DNA: the pot fills with the day's new infections and deaths (weighted by severity) and with a
 * small trickle while the disease is active, and releases a few points at random. */
static __attribute__((unused)) void dna_points(DREC *d)
{
    if (d->infectedPointsPotAll < 200 - d->dnaPointsGained) {
        double inc = d->infectedThisTurn * 2e-8 * (1 + d->globalSeverity / 100) + d->deadThisTurn * 1e-8
            + d->globalInfectedPercent * d->globalSeverity / 200;
        d->infectedPointsPot = fmax(0.0, d->infectedPointsPot + inc);
        d->infectedPointsPotAll += inc;
    }
    if (d->globalLethality + d->globalInfectiousness > 0 && d->totalInfected > 0) {
        double trickle = d->difficulty == 0 ? 0.35 : 0.25;
        if (d->difficulty >= 2 && d->evoPoints > 20 + d->globalLethality * 3 + d->globalInfectiousness) trickle *= 0.1;
        d->infectedPointsPot += trickle;
        d->infectedPointsPotAll += trickle;
        double most = fmax(1.0, fmin(d->turnNumber / 100.0, (double)d->infectedPointsPot));
        double release = fmax(0.0, (double)rndi(-3, (int)most));
        if (d->infectedPointsPot > release) d->infectedPointsPot -= release;
        else { release = floor(d->infectedPointsPot); d->infectedPointsPot -= release; }
        d->evoPoints += (int)release;
    }
}

/* ------------------------------------------------------------------ set-up and checks */
static void initialise(DREC *d)
{
    if (d->difficultyVariable == 0) d->difficultyVariable = 2 * d->difficulty;
    d->globalHealthyPercent = d->globalUninfectedPercent = 1;
    d->globalInfectedPercent = d->globalDeadPercent = d->globalKilledPercent = d->globalZombiePercent = 0;
    d->globalCureResearch = d->globalCureResearchThisTurn = d->researchInefficiency = d->cureCompletePercent = 0;
    d->_cureFlag = d->_diseaseNoticed = 0;
    d->cureRequirements = fmax(1.0, d->cureRequirementBase * d->cureBaseMultiplier);
    d->mutationCounter = 0;
    d->_mutatedThisTurn = 0;
    d->infectedPointsPot = d->infectedPointsPotAll = 0;
    d->globalPriority = d->globalAwareness = d->bonusPriority = 0;
    d->globalSeverityPlusLethality = d->globalSeverity + d->globalLethality;
    prepare_totals(d);
}

/* Evolution costs come in negative; each level of genetic drift makes them dearer. */
static int drift_cost(DREC *d, int cost)
{
    double drift = fmax(0.0, (double)d->geneticDrift);
    if (d->geneticDriftMax > 0 && drift > d->geneticDriftMax) drift = d->geneticDriftMax;
    double factor = 1.0 + drift * M_DRIFT_MULTI(d);
    return factor == 1.0 ? cost : (int)lround(cost * factor);
}

/* A DNA total or day number outside what a game can reach means the record was tampered with. */
#define EVO_POINTS_LIMIT 100000000
#define TURN_LIMIT 10000000
static int check_evo(DREC *d) { return d->evoPoints >= 0 && d->evoPoints <= EVO_POINTS_LIMIT; }
static int check_turn(DREC *d) { return d->turnNumber >= 0 && d->turnNumber <= TURN_LIMIT; }

/* The fields both families' TestLibrary expect DiseaseTest to change, and how. */
static void disease_test_common(DREC *d)
{
    d->totalInfected += 57000;
    d->totalFlaskEmpty += 666;
    d->infectedCountryCount += 777;
    d->zombiesThisTurn += 93;
    d->hordeWaterSpeed += 0.34f;
    d->nexusMinInfect += 0.123f;
    d->totalControlledInfected += 67;
    d->diseaseType = DT_NECROA;
    d->fortDifficultyModifier = 0.5f;
    d->_isScenario = 1;
    d->cheatFlags |= 1 << CHEAT_TURBO;
    d->apeBonusPriorityGlobal += 50;
    d->populationImmunity += 19;
    d->simianNarrativePath += 2;
    d->recomputePathsFlag += 1;
    d->superCureCountryNumber += 1;
}
