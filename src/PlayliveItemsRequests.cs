/*
 * Buys an item or an item package from the Playlive exchange. Both public entry points start the
 * same BuyItemInternal coroutine on Coroutiner and differ only in where the purchasable label
 * comes from. The coroutine fills a BuyOrder, builds a buy request with a fresh idempotency id,
 * sends it, and reports the BuyTransaction or an error through the callbacks.
 */
using System;
using System.Collections;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.CrossPromo.CrossPromoInternal;

//EXAMPLE-SAMPLE: Item requests
//This is a sample for ItemRequests - similar logic applies to all other specific requests supported by the SDK
public class PlayliveItemsRequests
{

	/// <summary>
	/// Returns as soon as the coroutine starts, so the purchase result only arrives later through a
	/// callback. quantity defaults to one unit.
	/// </summary>
	public static void BuyItem(Item item, Price price, string accountId, string profileId, Action<BuyTransaction> callback, 
        Action<Exception> errorCallback = null, int quantity = 1)
    {
        Coroutiner.StartCoroutine(BuyItemInternal(item.Label, price, accountId, profileId, quantity, callback, errorCallback));
    }

	public static void BuyItemPackage(ItemPackage item, Price price, string accountId, string profileId, Action<BuyTransaction> callback, 
        Action<Exception> errorCallback = null, int quantity = 1)
    {
        Coroutiner.StartCoroutine(BuyItemInternal(item.Label, price, accountId, profileId, quantity, callback, errorCallback));
    }

    private static IEnumerator BuyItemInternal(string itemLabel, Price price, string accountId, string profileId, int quantity, Action<BuyTransaction> callback, Action<Exception> errorCallback)
    {
        BuyOrder order = BuyOrder.CreateItemBuyOrder();
        order.ProfileId = profileId;
        order.PurchasableLabel = itemLabel;
        order.RequestedPrice = price;
        // The cast to uint wraps negative values: a quantity of -1 becomes 4294967295.
        order.Quantity = (uint)quantity;

        IRequest<BuyTransaction> buyTransactionRequest = null;
        try
        {
            // Each call makes its own idempotency id, so calling BuyItem twice places two separate
            // orders.
            buyTransactionRequest = Registry.ExchangeRequestFactory.PrepareBuyRequest(order, Helpers.GenerateIdempotencyId());
        }
        catch (Exception exception)
        {
            // When building the request fails, errorCallback and HandleErrors both run here. When
            // sending fails, errorCallback is handed to HandleErrors instead.
            if (errorCallback != null)
                errorCallback(exception);

            PlayliveManager.Instance.HandleErrors(exception);
        }

        if (buyTransactionRequest != null)
        {
            yield return buyTransactionRequest.Send();

            if (buyTransactionRequest.IsSuccessful)
            {
                // A successful request with a null Result is still reported to errorCallback as a
                // failure.
                if (buyTransactionRequest.Result != null)
                {
                    //You will need this value for checking item
                    if (callback != null)
                        callback(buyTransactionRequest.Result);
                }
                else
                {
                    if (errorCallback != null)
                        errorCallback(new Exception("Buy result is null"));
                }
            }
            else
            {
                PlayliveManager.Instance.HandleErrors(buyTransactionRequest.Error, errorCallback);
            }
        }
    }


}
