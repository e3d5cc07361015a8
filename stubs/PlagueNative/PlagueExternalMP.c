/* Replacement for the game's native simulation library, PlagueExternalMP: the versus game's day
 * model that MPDiseaseExternal calls (MPDisease.GameUpdate, MPLocalDisease.GameUpdate) and the
 * country entry points of MPCountryExternal.
 *
 * The game pins MPDiseaseData, MPCountryData and MPLocalDiseaseData and passes their addresses;
 * this library changes them in place. The structs in records.h mirror those C# classes field for
 * field, in the same order (Sequential, Pack=8, bools as int), and are generated from them by
 * gen_records.py. The model is sim_model.h, shared with the single player library; random
 * numbers come from that library (linked, so both draw through the callbacks SPPluginManager
 * registers). Built by PlagueNative.targets. */
#include <math.h>
#include <stdint.h>
#include "records.h"

#define EXPORT __attribute__((visibility("default")))

double plague_rand_float(double lo, double hi);
int plague_rand_int(int lo, int hi);
static double rnd(double lo, double hi) { return plague_rand_float(lo, hi); }
static int rndi(int lo, int hi) { return plague_rand_int(lo, hi); }

#define DREC MPDiseaseData
#define CREC MPCountryData
#define LREC MPLocalDiseaseData
#define M_LOCAL_PRIORITY_MULT(d) 1.0
#define M_GLOBAL_PRIORITY_MULT(d) 1.0
#define M_BORDER_ENHANCE(d) ((d)->_closedBordersSpreadEnhance ? 1.0 : 0.0)
#define M_DRIFT_MULTI(d) 0.1
#define M_FAKE_NEWS_STARTED(d) 1
#define M_FAKE_NEWS_DROP(d) 0.0
#define M_VAMP_RAGE(d) 0.0
#define M_RESEARCH_FLOOR(d, ld) 0.0
#include "sim_model.h"

/* ------------------------------------------------------------------ registered diseases */
/* SetDiseases hands over every disease in play, in id order; the game keeps them pinned until
 * the next call, so the addresses stay good between calls. */
#define MAX_DISEASES 8
static MPDiseaseData *diseases[MAX_DISEASES];
static int diseaseCount;
/* Countries updated since each disease's DiseaseUpdate, for the averages of the post update. */
static int countriesToday[MAX_DISEASES];

EXPORT void SetDiseases(MPDiseaseData **list, int count)
{
    diseaseCount = 0;
    for (int i = 0; list && i < count && i < MAX_DISEASES; i++) diseases[diseaseCount++] = list[i];
}

static MPDiseaseData *registered(int id)
{
    for (int i = 0; i < diseaseCount; i++)
        if (diseases[i] && diseases[i]->id == id) return diseases[i];
    return 0;
}

static int *countries_today(const MPDiseaseData *d) { return &countriesToday[(unsigned)d->id % MAX_DISEASES]; }

/* A whole number of people for a fractional amount: the fraction is one more with that chance. */
static int64_t whole(double amount)
{
    if (!(amount > 0)) return 0;
    double w = floor(amount);
    return (int64_t)w + (rnd(0, 1) < amount - w ? 1 : 0);
}

/* ------------------------------------------------------------------ entry points */
/* The changes MPDisease.TestLibrary expects, each check of it in turn. */
EXPORT void DiseaseTest(MPDiseaseData *d)
{
    disease_test_common(d);
    d->_nexusBonus = 1;
}

EXPORT void DiseaseInitialise(MPDiseaseData *d) { initialise(d); }
EXPORT int GetGeneticDriftCost(MPDiseaseData *d, int cost) { return drift_cost(d, cost); }
EXPORT int CheckEvo(MPDiseaseData *d) { return check_evo(d); }
EXPORT int CheckTurn(MPDiseaseData *d) { return check_turn(d); }

EXPORT void DiseaseUpdate(MPDiseaseData *d, int64_t totalPop)
{
    (void)totalPop;
    begin_day(d);
    prepare_totals(d);
    *countries_today(d) = 0;
}

/* One country: this disease's own spread and deaths as in single player, the public order both
 * diseases together leave, and the fight over the opponent's patients: this disease also infects
 * people the opponent controls (they become its uncontrolled infected), the more easily the
 * weaker the opponent's infectiousness, and kills some of them. */
EXPORT void DiseaseCountryUpdate(MPDiseaseData *d, MPCountryData *c, MPLocalDiseaseData *ld, MPLocalDiseaseData *otherLd)
{
    double orig = c->originalPopulation > 0 ? (double)c->originalPopulation : 1.0;
    local_rates(d, c, ld, ld->_controlledInfected + (otherLd ? otherLd->_controlledInfected : 0));
    if (ld->gemBonusInfectivityMultiplier > 0) ld->localInfectiousness *= ld->gemBonusInfectivityMultiplier;
    if (ld->gemBonusLethalityMultiplier > 0) ld->localLethality *= ld->gemBonusLethalityMultiplier;
    ld->localInfectiousness += ld->gemBonusInfectivity;
    ld->localSeverity += ld->gemBonusSeverity;
    ld->localLethality += ld->gemBonusLethality;
    ld->diseaseSpecificLocalInfectiousness = ld->localInfectiousness;
    ld->diseaseSpecificLocalLethality = ld->localLethality;
    c->publicOrder = public_order_from(public_order_effect(ld) + (otherLd ? public_order_effect(otherLd) : 0), c, d->difficultyVariable);
    local_research(d, c, ld, 0);
    /* This disease's uncontrolled infected are the opponent's patients too: no more of them than
     * the opponent still has, and those of them who die or recover leave the opponent as well. */
    if (otherLd) ld->uncontrolledInfected = min64(ld->uncontrolledInfected, max64(0, otherLd->_controlledInfected));
    int64_t shared = ld->uncontrolledInfected;
    int64_t spread = move_people(d, c, ld, MODE_STANDARD);
    if (otherLd) otherLd->_controlledInfected -= shared - ld->uncontrolledInfected;

    if (otherLd) {
        MPDiseaseData *other = registered(otherLd->diseaseID);
        double mine = fmax(0.0, (double)d->globalInfectiousness);
        double theirs = other ? fmax(0.0, (double)other->globalInfectiousness) : mine;
        double edge = mine + theirs > 0 ? mine / (mine + theirs) : 0.5;
        double pool = (double)max64(0, otherLd->_controlledInfected - ld->uncontrolledInfected);
        int64_t caught = min64((int64_t)pool, whole(ld->_controlledInfected * ld->localInfectiousness / 100.0 * GROWTH * edge * rnd(0.5, 1.5) * pool / orig));
        ld->uncontrolledInfected += caught;
        spread += caught;
        int64_t killed = min64(min64(ld->uncontrolledInfected, otherLd->_controlledInfected),
                               whole(ld->uncontrolledInfected * ld->localLethality / 100.0 * DEATH_RATE * rnd(0.5, 1.5)));
        ld->uncontrolledInfected -= killed;
        otherLd->_controlledInfected -= killed;
        c->deadPopulation += killed;
        ld->killedPopulation += killed;
    }
    account(d, c, ld, spread);
    (*countries_today(d))++;
}

/* The end of the day: world shares and priority, research (leaning towards whichever disease the
 * world fears more), and DNA income from this disease's share of the world's new infections and
 * from its dead. */
EXPORT void DiseasePostLocalUpdate(MPDiseaseData *d, int64_t totalPop, int64_t controlledInfectedAll)
{
    post_country(d, *countries_today(d), totalPop);
    d->globalDeadPriority = floor(fmin(100.0, d->globalDeadPercent * 300.0));
    add_research(d, fmax(0.0, 1.0 + d->researchFocusMod), 1);

    double pop = totalPop > 0 ? (double)totalPop : 1.0;
    double share = controlledInfectedAll > 0 ? (double)d->totalControlledInfected / controlledInfectedAll : 1.0;
    d->infectedIncomeTurnDNA = (double)max64(0, d->infectedThisTurn) / pop * 150.0 * (1.0 + d->globalSeverity / 100.0) * share;
    d->corpseIncomeTurnDNA = (double)max64(0, d->deadThisTurn) / pop * 100.0 * (1.0 + d->corpseIncomeMultiplier);
    d->infectedIncome += d->infectedIncomeTurnDNA;
    d->corpseIncome += d->corpseIncomeTurnDNA;
    d->incomeRemainder += d->infectedIncomeTurnDNA + d->corpseIncomeTurnDNA;
    double points = floor(d->incomeRemainder);
    d->evoPoints += (int)points;
    d->incomeRemainder -= points;
}

/* ------------------------------------------------------------------ MPCountryExternal */
/* A round trip over the country record: the first, a middle and the last fields change. */
EXPORT void CountryTest(MPCountryData *c)
{
    c->countryNumber += 1;
    c->healthyPopulation += 57000;
    c->publicOrder += 0.34;
    c->apeLabStatus = APE_LAB_ACTIVE;
}

EXPORT double GetPublicOrderEffect(MPLocalDiseaseData *ld) { return public_order_effect(ld); }

/* Public order left by the infected's damage, the government's order and the difficulty. */
EXPORT void UpdatePublicOrder(MPCountryData *c, double infectedPublicOrder, double difficultyVariable)
{
    c->publicOrder = public_order_from(infectedPublicOrder, c, difficultyVariable);
}
