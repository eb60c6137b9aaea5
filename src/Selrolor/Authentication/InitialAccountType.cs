/*
 * Single-member enum: TemporaryAccount is its only value and its default.
 */
namespace Selrolor.Authentication
{
    public enum InitialAccountType
    {
        TemporaryAccount
    }
}
