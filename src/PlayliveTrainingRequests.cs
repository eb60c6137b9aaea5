/*
 * Loads item and setting resources and drives the item upgrade lifecycle (start, finish, list
 * ongoing, speed up) against the Playlive services. Each public method is a Unity coroutine that
 * sends one prepared request, waits for it, then reports through its success or failure callback.
 * Only the static-data loader keeps state between calls: it pages through results using the
 * instance's offset and accumulated list. Two loads on the same instance must therefore not
 * overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using Selrolor.Playlive.Services.Registry;

public class PlayliveTrainingRequests
{
    /// <summary>
    /// Offset of the next page for LoadStaticDataCoroutine; it advances by each full page and goes
    /// back to 0 when the outermost call finishes.
    /// </summary>
    private uint currentOffset;
    /// <summary>
    /// Items gathered across pages. The same list object is passed to onSuccess and then emptied
    /// when the outermost call finishes, so a caller that keeps the items must copy them first.
    /// </summary>
    private List<Item> resourcesTempList;

    public PlayliveTrainingRequests()
    {
        currentOffset = 0;
        resourcesTempList = new List<Item>();
    }

    public IEnumerator LoadStaticDataCoroutine(string dataType, Action<IList<Item>> onSuccess, Action<Exception> onFail,
        bool clearTemp = true)
    {
        var criteria = new Criteria();
        criteria.SetFieldSearch(ResourceFields.Label, dataType);
        criteria.Offset = currentOffset;
        criteria.Limit = 100;

        var resourcesRequest = ItemResourceRequestFactory.PrepareGetResourcesRequest(criteria);

        yield return resourcesRequest.Send();

        if (resourcesRequest.IsSuccessful)
        {
            for (int i = 0; i < resourcesRequest.Result.Count; i++)
            {
                resourcesTempList.Add(resourcesRequest.Result[i]);
            }

            // A page of 100 or more means more may follow. With 250 matching items, pages return
            // 100, 100 and 50, the offset goes 0, 100, 200, and onSuccess gets all 250. With
            // exactly 200, a third request returns 0 items and ends the paging.
            if (resourcesRequest.Result.Count >= 100)
            {
                currentOffset += (uint) resourcesRequest.Result.Count;
                // Yielding the nested coroutine waits for it to finish. Passing false stops the
                // inner calls from resetting the offset and list, leaving that to the outermost
                // call.
                yield return LoadStaticDataCoroutine(dataType, onSuccess, onFail, false);
            }
            else
            {
                onSuccess?.Invoke(resourcesTempList);
            }
        }
        else
        {
            onFail(resourcesRequest.Error);
        }

        // This runs after both success and failure, so a failed page also discards the items
        // gathered so far.
        if (clearTemp)
        {
            currentOffset = 0;
            resourcesTempList.Clear();
        }
    }

    public IEnumerator StartTrainingCoroutine(Item targetItem, Action<ItemUpgrade> onSuccess, Action<Exception> onFail)
    {
        var order = new UpgradeOrder();

        order.ProfileId = TdF.Player.PlayerProfile.Instance.GetProfile().Id;
        order.ItemLabel = targetItem.Label;
        // The order always uses the first entry of the item's upgrade prices.
        order.UpgradePrice = targetItem.Content.UpgradePrices[0];

        IRequest<ItemUpgrade> request = null;

        // If preparing throws, both onFail and the manager's error handler are told and nothing is
        // sent; a failed send reaches onFail only.
        try
        {
            request = ItemUpgradeRequestFactory.PrepareStartUpgradeRequest(order, Helpers.GenerateIdempotencyId());
        }
        catch (Exception e)
        {
            onFail?.Invoke(e);
            Singleton<PlayliveManager>.Instance.HandleErrors(e);
        }

        if (request != null)
        {
            yield return request.Send();

            if (request.IsSuccessful)
            {
                onSuccess(request.Result);
            }
            else
            {
                onFail(request.Error);
            }
        }
    }
    
    public IEnumerator FinishTrainingCoroutine(ItemUpgrade upgradedItem, Action<ItemUpgradeTransaction> onSuccess, 
        Action<Exception> onFail)
    {
        IRequest<ItemUpgradeTransaction> request = null;

        try
        {
            request = ItemUpgradeRequestFactory.PrepareFinishUpgradeRequest(upgradedItem.Id);
        }
        catch (Exception e)
        {
            onFail?.Invoke(e);
            Singleton<PlayliveManager>.Instance.HandleErrors(e);
        }

        if (request != null)
        {
            yield return request.Send();

            if (request.IsSuccessful)
            {
                onSuccess(request.Result);
            }
            else
            {
                onFail(request.Error);
            }
        }
    }
    
    public IEnumerator GetRunningTrainingsCoroutine(Action<IList<ItemUpgrade>> onSuccess, Action<Exception> onFail)
    {
        var criteria = new Criteria();
        criteria.SetFieldFilter(ItemUpgradeFields.ProfileId, TdF.Player.PlayerProfile.Instance.GetProfile().Id);
        
        IRequest<IList<ItemUpgrade>> request = null;

        try
        {
            request = ItemUpgradeRequestFactory.PrepareGetOngoingItemUpgradesRequest(criteria);
        }
        catch (Exception e)
        {
            onFail?.Invoke(e);
            Singleton<PlayliveManager>.Instance.HandleErrors(e);
        }

        if (request != null)
        {
            yield return request.Send();

            if (request.IsSuccessful)
            {
                onSuccess(request.Result);
            }
            else
            {
                onFail(request.Error);
            }
        }
    }

    public IEnumerator SpeedUpTrainingCoroutine(ItemUpgrade upgradedItem, Price speedupFee, 
        Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail)
    {
        // Preparation is not inside a try block here, so an exception from the factory ends the
        // coroutine without calling either callback.
        var request = ItemUpgradeRequestFactory.PrepareSpeedupUpgradeRequest(upgradedItem.Id, speedupFee);

        yield return request.Send();

        if (request.IsSuccessful)
        {
            onSuccess(request.Result);
        }
        else
        {
            onFail(request.Error);
        }
    }
    
    public IEnumerator GetSettingsCoroutine(string settingsName, Action<IList<Setting>> onSuccess, Action<Exception> onFail)
    {
        var criteria = new Criteria();
        // The search is by label with no offset or limit set, so a single request is sent and its
        // result is passed on as is.
        criteria.SetFieldSearch(ResourceFields.Label, settingsName);

        var settingsRequest = SettingResourceRequestFactory.PrepareGetResourcesRequest(criteria);

        yield return settingsRequest.Send();

        if (settingsRequest.IsSuccessful)
        {
            onSuccess(settingsRequest.Result);
        }
        else
        {
            onFail(settingsRequest.Error);
        }
    }
}
