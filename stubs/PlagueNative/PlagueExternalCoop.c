/* Replacement for the game's native simulation library, PlagueExternalCoop: the country entry
 * points of CoopCountryExternal for the co-op game.
 *
 * The game pins CoopCountryData and CoopLocalDiseaseData and passes their addresses; this library
 * changes them in place. The structs in records.h mirror those C# classes field for field, in the
 * same order (Sequential, Pack=8, bools as int), and are generated from them by gen_records.py.
 * The rules are the multiplayer library's (see PlagueExternalMP.c). Built by PlagueNative.targets. */
#include "records.h"

#define EXPORT __attribute__((visibility("default")))

enum { APE_LAB_ACTIVE = 2 };

/* A round trip over the country record: the first, a middle and the last fields change. */
EXPORT void CountryTest(CoopCountryData *c)
{
    c->countryNumber += 1;
    c->healthyPopulation += 57000;
    c->publicOrder += 0.34;
    c->apeLabStatus = APE_LAB_ACTIVE;
}

/* Public order damage of one local disease: the infected share weighted by the square of
 * severity, plus the dead share (as SPLocalDisease.GetPublicOrderEffect). */
EXPORT double GetPublicOrderEffect(CoopLocalDiseaseData *ld)
{
    double s = ld->localSeverity / 135.0;
    return ld->infectedPercent * 2.0 / (0.5 + ld->infectedPercent) * s * s + ld->deadPercent;
}

/* Public order left by the infected's damage, the government's order and the difficulty. */
EXPORT void UpdatePublicOrder(CoopCountryData *c, double infectedPublicOrder, double difficultyVariable)
{
    double damage = infectedPublicOrder > 0 ? infectedPublicOrder : 0;
    double order = 1.0 - damage + c->govPublicOrder * c->importance + difficultyVariable / 100.0;
    c->publicOrder = order < 0 ? 0 : (order > 1 ? 1 : order);
}
