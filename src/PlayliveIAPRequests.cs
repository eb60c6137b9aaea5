/*
 * Wraps Playlive SDK in-app purchase requests as Unity coroutines. They fetch the package list,
 * start a transaction on the Google or Apple route, submit store receipts for server-side
 * validation, and mark a transaction as invalidated. Each coroutine builds a request from a
 * Registry factory, yields its Send, and then calls either the success callback or the failure
 * callback. In the failure callback, the bool is true when building the request threw and false
 * when the sent request failed. The buy flows send errors through HandleIAPError, which calls
 * PlayliveManager, GameAnalytics and the game's logging service in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Selrolor.Playlive.Request;

using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;

using Selrolor.Playlive.Logging;

using GameAnalyticsSDK;

using TdF.Player;

/// <summary>
/// Holds no per-instance state, so one instance can run several coroutines at once. Each method
/// does nothing until its IEnumerator is run, for example by StartCoroutine.
/// </summary>
public class PlayliveIAPRequests
{
    /// <summary>
    /// These two constants appear only in the GameAnalytics error text, so they must be updated by
    /// hand when the game or its assets are released.
    /// </summary>
    private const string GAME_VERSION = "1.3.6";
    private const int ASSET_VERSION = 129;

    /// <summary>
    /// An empty ResourceCriteria asks for all packages with no filter. Both callbacks are called
    /// without a null check, so callers pass both.
    /// </summary>
    public IEnumerator GetIAPPackagesCoroutine(Action<IList<IAPPackage>> onSuccess, Action<Exception> onFail)
    {

        //EXAMPLE-SAMPLE: Prepare request for IAP packages data
        ResourceCriteria criteria = new ResourceCriteria();
        
        //EXAMPLE-SAMPLE: Prepare request for IAP packages data
        IRequest<IList<IAPPackage>> request = Registry.IAPPackageResourceRequestFactory.PrepareGetResourcesRequest(criteria);


        //EXAMPLE-SAMPLE: Retrieve package data
        yield return request.Send();

        if (request.IsSuccessful)
        {
            onSuccess (request.Result);
        }
        else
        {
            onFail(request.Error);
        }
    }

    // Google or Apple IAP route selection
    public IEnumerator StartIAPTransactionCoroutine(IAPPackage package, Action<IAPTransaction> onSuccess, Action<Exception, bool> onFail)
    {
        //Specify required details for the query
        ResourceCriteria criteria = new ResourceCriteria();

        // Stays null if building the request throws, and that skips the Send block below.
        IRequest<IAPTransaction> request = null;

        try
        {
            // Any store string containing "google" as a case-sensitive substring takes the Google
            // route, and every other value takes the Apple route. For example, "google_play" goes
            // to Google, while "Google" or "apple" goes to Apple.
            if (package.Content.Store.Contains("google"))
            {
                // The player id comes from the PlayerProfile singleton. A missing profile throws
                // here, and the catch below handles it.
                request = Registry.IAPGoogleRequestFactory.PrepareStartRequest(PlayerProfile.Instance.GetProfile().Id
                    , package.Id);
            }
            else
            {
                request = Registry.IAPAppleRequestFactory.PrepareStartRequest(PlayerProfile.Instance.GetProfile().Id
                    , package.Id);
            }
        }
        catch(Exception ex)
        {
            // A true flag means the failure happened before any network call.
            if (onFail != null)
                onFail(ex, true);
        
            // PlayliveManager sees the error after the caller's onFail, in both this branch and
            // the server-failure branch.
            PlayliveManager.Instance.HandleErrors(ex);
        }

        if (request != null)
        {
            yield return request.Send();

            if (request.IsSuccessful)
            {
                onSuccess (request.Result);

            }
            else
            {
                // A false flag marks a failure reported by the server after the request was sent.
                if (onFail != null)
                    onFail(request.Error, false);

                PlayliveManager.Instance.HandleErrors(request.Error);
            }
        }
    }


    /// <summary>
    /// Sends a Google buy request whose message, signature and price are all the literal
    /// "to_invalidate", so only the transaction id carries real data. The callback gets no result
    /// and runs whether the request succeeded, failed or was never built.
    /// </summary>
    public IEnumerator InvalidateTransaction(string transactionID, Action callback)
    {
        //Fill data for transaction to invalidate it
        IAPFulfillmentReference fulfillment = new IAPFulfillmentReference();
        fulfillment.PriceReal = "to_invalidate";
        fulfillment.TransactionId = transactionID;

        IRequest<IAPTransaction> request = null;

        try
        {
            IAPValidationDataGoogle toInvalidate = new IAPValidationDataGoogle("to_invalidate", "to_invalidate"
                        , fulfillment);

                    // The Google factory is used here whatever the player's platform.
                    request = Registry.IAPGoogleRequestFactory.PrepareBuyRequest(toInvalidate);
        }
        catch (Exception ex)
        {
                PlayliveManager.Instance.HandleErrors(ex);
            }

        // If building the request threw, nothing is sent, but the callback below still runs.
        if (request != null)
        {
            //After we set up the request we can send it to invalidate the transaction
            yield return request.Send();

            //Transaction status should have changed to "invalidated"
            if (request.Result != null)
                UnityEngine.Debug.Log(String.Format("InvalidateTransaction - new status: {0}", request.Result.Status));
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Sends an Apple receipt payload together with the transaction id and the localized price
    /// string, so the server can validate the purchase and create the transaction record.
    /// </summary>
    public IEnumerator IAPBuyiOSCoroutine(string transactionID, string payload, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception, bool> onFail)
    {
                        //Create new object with the 2 required properties for the transaction - price and transaction id
                        IAPFulfillmentReference fulfillment = new IAPFulfillmentReference();
                        fulfillment.PriceReal = localizedPriceString;
                        fulfillment.TransactionId = transactionID;

                        //New happy transaction :)
                        IAPValidationDataApple toInvalidate = new IAPValidationDataApple(payload, fulfillment);

                        //Prepare request to check if such transaction does not exist - this will create new item if none is created yet
                        IRequest<IAPTransaction> request = null;

                        // The flag skips sending whenever building the request threw, in addition
                        // to the null check on the request.
                        bool error = false;
                        try
                        {
                            request = Registry.IAPAppleRequestFactory.PrepareBuyRequest(toInvalidate);
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            if (onFail != null)
                                onFail(ex, true);

                            // The log records a fixed marker instead of the payload and passes
                            // true so the analytics event is tagged as iOS.
                            HandleIAPError(ex, true, transactionID, "not-defined", "not-defined", "[payload probably too big]", localizedPriceString);
                        }


                    if (request != null && !error)
                    {
                        //Send request to the server
                        yield return request.Send();

                        //IAP transaction status should be set to Successful here - all validations are done on the server
                        if (request.IsSuccessful)
                        {
                            onSuccess(request.Result);
                        }
                        else
                        {

                            if (onFail != null)
                                onFail (request.Error, false);

                        // Unlike the catch above, a server-side failure logs the full receipt
                        // payload.
                        HandleIAPError(request.Error, true, transactionID, "not-defined", "not-defined", payload, localizedPriceString);
                        }
                    }
    }


    /// <summary>
    /// payloadDecode must hold a "json" key and a "signature" key. Both values are turned into
    /// strings with ToString, so a null value under either key throws here, before any callback
    /// runs.
    /// </summary>
    public IEnumerator IAPBuyGoogleCoroutine(string transactionID, Hashtable payloadDecode, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception, bool> onFail)
    {

        if (payloadDecode.ContainsKey("json") && payloadDecode.ContainsKey("signature"))
        {

            // message is the purchase data that the server checks against signature.
            var message = payloadDecode["json"].ToString();
            var signature = payloadDecode["signature"].ToString();

            //Fill data for transaction
            IAPFulfillmentReference fulfillment = new IAPFulfillmentReference();
            fulfillment.PriceReal = localizedPriceString;
            fulfillment.TransactionId = transactionID;

            IAPValidationDataGoogle toInvalidate = new IAPValidationDataGoogle(message, signature
                , fulfillment);

            //Prepare request to check if such transaction does not exist - this will create new item if none is created yet
            IRequest<IAPTransaction> request = null;

            bool error = false;
            try
            {
                request = Registry.IAPGoogleRequestFactory.PrepareBuyRequest(toInvalidate);
            }
            catch (Exception ex)
            {
                error = true;
                if (onFail != null)
                    onFail(ex, true);

                // Passes false so the event is tagged as Android, and logs the real message with a
                // marker in place of the signature.
                HandleIAPError(ex, false, transactionID, message, "[signature probably too big]", "not-defined", localizedPriceString);
            }


            if (request != null && !error)
            {
                //Send request to the server
                yield return request.Send();

                //IAP transaction status should be set to Successful here - all validations are done on the server
                if (request.IsSuccessful)
                {
                    onSuccess(request.Result);
                }
                else
                {
                    if (onFail != null)
                        onFail(request.Error, false);

                    // A server-side failure logs the real signature.
                    HandleIAPError(request.Error, false, transactionID, message, signature, "not-defined", localizedPriceString);
                }
            }
        }
        else
        {
            // A receipt missing either key never reaches the server and is reported as a
            // preparation failure (true). For example, a table with only "json" lands here.
            Exception ex = new InvalidArgumentException("payload", "fake receipt", "Payload doesn't contain required properties");

            if (onFail != null)
                onFail(ex, true);

            HandleIAPError(ex, false, transactionID, "not-defined", "not-defined", "not-defined", localizedPriceString);
        }
    }

    /// <summary>
    /// Sends one error to three sinks in order: PlayliveManager, a GameAnalytics event, then the
    /// game's IAP logging category. ios only selects the analytics tag.
    /// </summary>
    private void HandleIAPError(Exception ex, bool ios, string transactionID, string message, string signature, string payload, string localizedPriceString)
    {
        PlayliveManager.Instance.HandleErrors(ex);
        SendEventToGameAnalytics (ex, ios, transactionID, message, signature, payload, localizedPriceString);

		// This log line carries only the transaction id, the price and the exception message, not
		// the receipt data. Each null value is written as "NULL".
		Selrolor.TdF.ServiceLocator.Instance.Logging.Log (Selrolor.TdF.LoggingCategory.IAP, Selrolor.TdF.LoggingPiority.ERROR, "IAPError" +
            "\ntransactionID: " + (transactionID != null ? transactionID : "NULL") + 
            "\nlocalizedPriceString: " + (localizedPriceString != null ? localizedPriceString : "NULL") +
            "\nexception:" + ((ex != null && ex.Message != null) ? ex.Message : "NULL"));
    }

    /// <summary>
    /// Builds one multi-line warning event and writes "NULL" for any null field. The player id is
    /// read only if the singleton, the profile and the id are all non-null. The exception is
    /// written with ToString, so its type and stack trace are included.
    /// </summary>
    private void SendEventToGameAnalytics(Exception ex, bool ios, string transactionID, string message, string signature, string payload, string localizedPriceString)
    {
        GameAnalytics.NewErrorEvent(GAErrorSeverity.Warning, ((ios ? "IAP-iOS-ErrorData" : "IAP-Android-ErrorData") +
            "\ntransactionID: + " + (transactionID != null ? transactionID : "NULL") +
            "\nmessage: + " + (message != null ? message : "NULL") +
            "\nsignature: + " + (signature != null ? signature : "NULL") +
            "\npayload: + " + (payload != null ? payload : "NULL") +
            "\nlocalizedPriceString: " + (localizedPriceString != null ? localizedPriceString : "NULL") +
            "\nplayerId: " + (PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile() != null && PlayerProfile.Instance.GetProfile().Id != null ? PlayerProfile.Instance.GetProfile().Id : "NULL") +
            "\ngame version: " + GAME_VERSION +
            "\nasset version: " + ASSET_VERSION +
            "\nexception:\n" + (ex != null ? ex.ToString() : "NULL")
        ));
    }
}
