/*
 * Single-method contract for removing the clan cost from a currency display.
 */
namespace Selrolor.Social.Clans
{
    public interface IUpdateCurrencyUI
    {
        void RemoveClanCostOnTheCurrencyUI();
    }
}
