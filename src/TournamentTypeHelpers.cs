/*
 * Steps through tournament types in a fixed cycle: STANDARD, BRONZE_ONLY, SILVER_ONLY, GOLD_ONLY,
 * ONE_DAY_EVENT and back to STANDARD. Any other type yields BRONZE_ONLY.
 */
using UnityEngine;

public static class TournamentTypeHelpers
{
    public static TournamentType GetNext(TournamentType type)
    {
        switch(type)
        {
        case TournamentType.STANDARD:        return TournamentType.BRONZE_ONLY;
        case TournamentType.BRONZE_ONLY:     return TournamentType.SILVER_ONLY;
        case TournamentType.SILVER_ONLY:     return TournamentType.GOLD_ONLY;
        case TournamentType.GOLD_ONLY:       return TournamentType.ONE_DAY_EVENT;
        case TournamentType.ONE_DAY_EVENT:   return TournamentType.STANDARD;
        }
        return TournamentType.BRONZE_ONLY;
    }
}
