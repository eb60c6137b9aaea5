/*
 * Comparison operators and clan fields that a filter can use; both enums number from 0 in
 * declaration order.
 */
namespace Selrolor.Social.Clans
{
    public enum FilterComparer
    {
        Equal,
        NotEqual,
        MoreThan,
        LessThan,
        MoreOrEqualThan,
        LessOrEqualThan,
        Between,
        Contains
    }

    public enum FilterParameter
    {
        Location,
        Name,
        MemberCount,
        TrophyCount
    }
}
