/* Replacement for the game's native simulation library, PlagueExternal: the single player day
 * model that SPDiseaseExternal calls through P/Invoke, and the random number callbacks that
 * SPPluginManager registers (the multiplayer and co-op libraries draw from them too).
 *
 * The game pins its records (SPDiseaseData, SPCountryData, SPLocalDiseaseData) and passes their
 * addresses; this library changes them in place. The structs in records.h mirror those C# classes
 * field for field, in the same order (Sequential, Pack=8, bools as int), and are generated from
 * them by gen_records.py; PlagueRecordSize and PlagueFieldOffset let the tests compare the two
 * layouts. The model itself is in sim_model.h. Built by PlagueNative.targets. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "records.h"

#define EXPORT __attribute__((visibility("default")))

/* ------------------------------------------------------------------ callbacks */
typedef void (*DebugFn)(const char *);
typedef float (*FloatRandFn)(float, float);
typedef int (*IntRandFn)(int, int);
typedef int (*GeneBonusFn)(float, int);

static DebugFn debugFn;
static FloatRandFn floatRandFn;
static IntRandFn intRandFn;
static GeneBonusFn geneBonusFn;

EXPORT void SetDebugFunction(DebugFn fp) { debugFn = fp; }
EXPORT void SetFloatRandFunction(FloatRandFn fp) { floatRandFn = fp; }
EXPORT void SetIntRandFunction(IntRandFn fp) { intRandFn = fp; }
EXPORT void SetOutbreakGeneBonusValueFunction(GeneBonusFn fp) { geneBonusFn = fp; }

/* Until the game registers its callbacks (SPPluginManager.InitialisePluginCallbacks), draws come
 * from a small generator of our own so a call never fails. */
static uint64_t fallbackState = 0x9E3779B97F4A7C15ull;
static double fallback_unit(void)
{
    fallbackState ^= fallbackState >> 12;
    fallbackState ^= fallbackState << 25;
    fallbackState ^= fallbackState >> 27;
    return (double)((fallbackState * 0x2545F4914F6CDD1Dull) >> 11) / 9007199254740992.0;
}

/* A float in [lo, hi], as ModelUtils.FloatRand. */
EXPORT double plague_rand_float(double lo, double hi)
{
    if (floatRandFn) return floatRandFn((float)lo, (float)hi);
    return lo + fallback_unit() * (hi - lo);
}

/* An int in [lo, hi], both ends included, as ModelUtils.IntRand. */
EXPORT int plague_rand_int(int lo, int hi)
{
    if (intRandFn) return intRandFn(lo, hi);
    if (hi <= lo) return lo;
    int v = lo + (int)(fallback_unit() * ((double)hi - lo + 1));
    return v > hi ? hi : v;
}

/* The game's outbreak gene bonus for a value, or 0 before the game has registered it. */
EXPORT int plague_gene_bonus(float value, int seed) { return geneBonusFn ? geneBonusFn(value, seed) : 0; }

EXPORT void plague_debug(const char *message) { if (debugFn) debugFn(message); }

static double rnd(double lo, double hi) { return plague_rand_float(lo, hi); }
static int rndi(int lo, int hi) { return plague_rand_int(lo, hi); }

/* ------------------------------------------------------------------ layout check */
typedef struct { const char *record; size_t size; } RecordInfo;
typedef struct { const char *record, *field; size_t offset; } FieldInfo;
#define PLAGUE_RECORD(r) { #r, sizeof(r) },
#define PLAGUE_FIELD(r, f) { #r, #f, offsetof(r, f) },
static const RecordInfo recordInfo[] = { PLAGUE_RECORD_LIST };
static const FieldInfo fieldInfo[] = { PLAGUE_FIELD_LIST };
#undef PLAGUE_RECORD
#undef PLAGUE_FIELD

/* Size of a mirrored record, or -1 for a name this library does not mirror. */
EXPORT int PlagueRecordSize(const char *record)
{
    for (size_t i = 0; i < sizeof recordInfo / sizeof recordInfo[0]; i++)
        if (strcmp(recordInfo[i].record, record) == 0) return (int)recordInfo[i].size;
    return -1;
}

EXPORT int PlagueFieldCount(const char *record)
{
    int n = 0;
    for (size_t i = 0; i < sizeof fieldInfo / sizeof fieldInfo[0]; i++)
        if (strcmp(fieldInfo[i].record, record) == 0) n++;
    return n;
}

/* Offset of a field in a mirrored record, or -1 when the mirror has no such field. */
EXPORT int PlagueFieldOffset(const char *record, const char *field)
{
    for (size_t i = 0; i < sizeof fieldInfo / sizeof fieldInfo[0]; i++)
        if (strcmp(fieldInfo[i].record, record) == 0 && strcmp(fieldInfo[i].field, field) == 0)
            return (int)fieldInfo[i].offset;
    return -1;
}

/* ------------------------------------------------------------------ the model on SP records */
#define MODEL_SP_MODES
#define DREC SPDiseaseData
#define CREC SPCountryData
#define LREC SPLocalDiseaseData
#define M_LOCAL_PRIORITY_MULT(d) ((d)->outbreakLocalPriorityMultiplier > 0 ? (d)->outbreakLocalPriorityMultiplier : 1.0)
#define M_GLOBAL_PRIORITY_MULT(d) ((d)->outbreakGlobalPriorityMultiplier > 0 ? (d)->outbreakGlobalPriorityMultiplier : 1.0)
#define M_BORDER_ENHANCE(d) ((d)->closedBordersSpreadEnhance)
#define M_DRIFT_MULTI(d) ((d)->geneticDriftMulti)
#define M_FAKE_NEWS_STARTED(d) ((d)->_fakeNewsStarted)
#define M_FAKE_NEWS_DROP(d) ((d)->fakeNewsInformDropPercent)
#define M_VAMP_RAGE(d) ((d)->vampBloodRageCasulatiesIncreased)
/* AGI and AI assisted research keep working where public order has collapsed. */
#define M_RESEARCH_FLOOR(d, ld) fmax((d)->globalResearchAgiMod > 0 ? (d)->globalResearchAgiMod : 0.0, \
    (d)->globalResearchAiAssistMod > 0 && (ld)->deadPercent < 1 ? (d)->globalResearchAiAssistMod : 0.0)
#include "sim_model.h"

/* Public order as LocalDisease.ComputePublicOrder: every country's deaths wear down the
 * disease-wide shield, and the shield blunts the damage. */
static void sp_public_order(SPDiseaseData *d, SPCountryData *c, SPLocalDiseaseData *ld)
{
    d->globalPublicOrderShield *= 1.0 - pow(ld->deadPercent, 5.0);
    double damage = public_order_effect(ld) * (1.0 - d->globalPublicOrderShield);
    c->publicOrder = public_order_from(damage, c, d->difficultyVariable);
}

static void sp_country(SPDiseaseData *d, SPCountryData *c, SPLocalDiseaseData *ld, int mode)
{
    local_rates(d, c, ld, infected_of(ld));
    sp_public_order(d, c, ld);
    local_research(d, c, ld, d->minResearchAllocation);
    account(d, c, ld, move_people(d, c, ld, mode));
}

/* The changes SPDisease.TestLibrary expects, each check of it in turn. */
EXPORT void DiseaseTest(SPDiseaseData *d)
{
    disease_test_common(d);
    d->nexusBonus = 1;
    d->vampireConversionPotTrigger += 43;
    d->vampHealSacrificeMod += 43.27f;
    d->templarDestroyed += 245;
    d->brexitExecute += 7;
    d->deadBodyTransmission += 0.5f;
    d->fakeNewsInformDropPercent += 0.23f;
    d->preSimulate += 22;
    d->vaccineStage = VS_KNOWLEDGE_FULL;
    d->globalInfectModMAX += 0.24f;
    d->startingAuthority += 0.25f;
    d->nationalPopUpper += 26;
    d->totalInfectedIntel += 27;
    d->genericFlags |= FLAG_CHEAT_THE_AVENGERS;
    d->totalPopulation += 29;
    d->drillZeroCountryNumber += 6;
}

EXPORT void DiseaseInitialise(SPDiseaseData *d) { initialise(d); }
EXPORT int GetGeneticDriftCost(SPDiseaseData *d, int cost) { return drift_cost(d, cost); }
EXPORT int CheckEvo(SPDiseaseData *d) { return check_evo(d); }
EXPORT void SetEvoPoints(SPDiseaseData *d, int points) { d->evoPoints = points < 0 ? 0 : points; }
EXPORT int CheckTurn(SPDiseaseData *d) { return check_turn(d); }
EXPORT void SetTurn(SPDiseaseData *d, int turn) { d->turnNumber = turn < 0 ? 0 : turn; }

/* ---- standard diseases (the misinformation mode shares the preparation and country steps) */
EXPORT void DiseaseUpdate(SPDiseaseData *d) { begin_day(d); }
EXPORT void DiseasePrepareTotals(SPDiseaseData *d) { prepare_totals(d); }
EXPORT void DiseaseCountryUpdate(SPDiseaseData *d, SPCountryData *c, SPLocalDiseaseData *ld) { sp_country(d, c, ld, MODE_STANDARD); }
EXPORT void DiseasePostCountryUpdate(SPDiseaseData *d, int countryCount, int64_t totalPop) { post_country(d, countryCount, totalPop); }
EXPORT void DiseasePostLocalUpdate(SPDiseaseData *d, int64_t totalPop)
{
    (void)totalPop;
    add_research(d, 1.0, 1);
    dna_points(d);
}

/* ---- misinformation: believers are the infected, those who learn the truth the dead; nothing
 * spreads before the campaign starts, and the cure research is the truth campaign. */
EXPORT void DiseaseUpdate_FakeNews(SPDiseaseData *d) { begin_day(d); }
EXPORT void DiseasePrepareTotals_FakeNews(SPDiseaseData *d) { prepare_totals(d); }
EXPORT void DiseaseCountryUpdate_FakeNews(SPDiseaseData *d, SPCountryData *c, SPLocalDiseaseData *ld) { sp_country(d, c, ld, MODE_STANDARD); }
EXPORT void DiseasePostCountryUpdate_FakeNews(SPDiseaseData *d, int countryCount, int64_t totalPop) { post_country(d, countryCount, totalPop); }
EXPORT void DiseasePostLocalUpdate_FakeNews(SPDiseaseData *d, int64_t totalPop)
{
    (void)totalPop;
    add_research(d, d->_fakeNewsStarted ? 1.0 : 0.0, 1);
    if (d->_fakeNewsStarted) dna_points(d);
}

/* ---- vampires: feeding kills and stirs up activity; the countries' activity makes the
 * disease's, and the day's new infected fill the conversion pot. */
EXPORT void DiseaseUpdate_Vampire(SPDiseaseData *d) { begin_day(d); }
EXPORT void DiseasePrepareTotals_Vampire(SPDiseaseData *d)
{
    prepare_totals(d);
    d->vampireActivity = 0;
}
EXPORT void DiseaseCountryUpdate_Vampire(SPDiseaseData *d, SPCountryData *c, SPLocalDiseaseData *ld)
{
    sp_country(d, c, ld, MODE_VAMPIRE);
    d->vampireActivity += ld->localVampireActivity;
}
EXPORT void DiseasePostCountryUpdate_Vampire(SPDiseaseData *d, int countryCount, int64_t totalPop)
{
    post_country(d, countryCount, totalPop);
    d->vampireActivity = d->vampireActivity / (countryCount > 0 ? countryCount : 1) + d->globalVampireActivityBonus;
}
EXPORT void DiseasePostLocalUpdate_Vampire(SPDiseaseData *d, int64_t totalPop)
{
    (void)totalPop;
    add_research(d, 1.0, 1);
    dna_points(d);
    if (d->infectedThisTurn > 0) d->vampireConversionPot += d->infectedThisTurn;
}

/* ---- cure mode: the player fights the pathogen. People recover, deaths rise where hospitals
 * overflow, lockdowns and tracing cut the spread, and vaccine research runs from the
 * development stage on, against the requirement the game sets for each stage; DNA (influence)
 * and the stages themselves are the game's. */
EXPORT void DiseaseUpdate_Cure(SPDiseaseData *d) { begin_day(d); }
EXPORT void DiseasePrepareTotals_Cure(SPDiseaseData *d)
{
    prepare_totals(d);
    d->totalInfectedIntel = 0;
}
EXPORT void DiseaseCountryUpdate_Cure(SPDiseaseData *d, SPCountryData *c, SPLocalDiseaseData *ld)
{
    local_rates(d, c, ld, infected_of(ld));
    sp_public_order(d, c, ld);
    ld->localCureResearch = 0;
    if (d->vaccineStage >= VS_DEVELOPMENT) {
        double allocation = clampd(ld->cureResearchAllocation, 0, 1);
        double order = fmax((double)c->publicOrder, M_RESEARCH_FLOOR(d, ld));
        ld->localCureResearch = c->medicalBudget * (0.25 + 0.75 * allocation) * order * fmax(1.0, (double)d->cureRequirementBase) * RESEARCH_SHARE;
        ld->localCureProgress += ld->localCureResearch / fmax(1.0, (double)d->cureRequirements);
    }
    int64_t spread = move_people(d, c, ld, MODE_CURE);
    int64_t infected = infected_of(ld);
    ld->infectionRateYesterday = ld->infectionRateToday;
    ld->localInfectionRate = ld->infectionRateToday = infected > 0 ? (float)((double)spread / infected) : 0;
    ld->localNewInfectedGUI = (float)spread;
    if (ld->infectedPercent > ld->highestInfectedPercent) ld->highestInfectedPercent = ld->infectedPercent;
    double outcomes = (double)ld->killedPopulation + c->healthyRecoveredPopulation;
    ld->localEstimatedDeathRate = outcomes > 0 ? (float)(ld->killedPopulation / outcomes) : 0;
    /* A country notices the outbreak once its infected share passes the national threshold (the
     * game's 0.011% while the record has none). */
    double threshold = d->nationalPopUpper > 0 ? (double)d->nationalPopUpper : 0.00011;
    if (!ld->_selfDiscovered && infected > 0 && ld->infectedPercent >= threshold) {
        ld->_selfDiscovered = 1;
        d->_diseaseNoticed = 1;
    }
    if (ld->_hasIntel) d->totalInfectedIntel += infected;
    account(d, c, ld, spread);
}
EXPORT void DiseasePostCountryUpdate_Cure(SPDiseaseData *d, int countryCount, int64_t totalPop)
{
    post_country(d, countryCount, totalPop);
    d->totalPopulation = totalPop;
}
/* Research joins the total; the game moves the stages and raises the cure flag itself. */
EXPORT void DiseasePostLocalUpdate_Cure(SPDiseaseData *d, int countryCount, int64_t totalPop)
{
    (void)countryCount; (void)totalPop;
    double added = d->vaccineStage >= VS_DEVELOPMENT ? fmax(0.0, (double)d->globalCureResearchThisTurn) : 0;
    d->globalCureResearchThisTurn = added;
    d->globalCureResearch += added;
    if (d->cureRequirements > 0) d->cureCompletePercent = clampd(d->globalCureResearch / d->cureRequirements, 0, 1);
}
/* After the game's stage logic: research and progress stay in range (the game's own floors kept). */
EXPORT void DiseasePostLocalUpdate_Cure2(SPDiseaseData *d, int countryCount, int64_t totalPop)
{
    (void)countryCount; (void)totalPop;
    if (d->globalCureResearch < 0) d->globalCureResearch = 0;
    d->cureCompletePercent = clampd(d->cureCompletePercent, 0, 1);
}
