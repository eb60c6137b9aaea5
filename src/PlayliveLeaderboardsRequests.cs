/*
 * Static wrappers for leaderboard and score requests. Each public method starts a private
 * coroutine on Coroutiner and returns at once. The coroutine builds a request from a Registry
 * factory, yields its Send, and then passes the result to callback or passes the error and
 * errorCallback to PlayliveManager.HandleErrors. Except for the leaderboard lookup, a successful
 * request whose result is null is reported to errorCallback as a new Exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Services;
using System.Linq;
using Selrolor.CrossPromo.CrossPromoInternal;

public static class PlayliveLeaderboardsRequests
{
    private const int SCORES_LIMIT_MAX = 100;

    public static void GetLeaderboard(string name, Action<Leaderboard> callback, Action<Exception> errorCallback = null)
    {
        Coroutiner.StartCoroutine(GetLeaderboardInternal(name, callback, errorCallback));
    }

    /// <summary>
    /// The request is built outside any try/catch, so an exception from the factory ends the
    /// coroutine without calling errorCallback.
    /// </summary>
    private static IEnumerator GetLeaderboardInternal(string name, Action<Leaderboard> callback, Action<Exception> errorCallback)
    {
        IRequest<Leaderboard> leaderboardRequest = Registry.LeaderboardRequestFactory.PrepareGetLeaderboardByNameRequest(name);

        yield return leaderboardRequest.Send();

        if (leaderboardRequest.IsSuccessful)
        {
            // Result is passed on as is, even when it is null.
            if (callback != null)
                callback(leaderboardRequest.Result);
        }
        else
        {
            PlayliveManager.Instance.HandleErrors(leaderboardRequest.Error, errorCallback);
        }
    }

    public static void SubmitLeaderboardScore(Leaderboard leaderboard, int score, string playerProfileId, Action<Selrolor.Playlive.Entities.Score> callback, Action<Exception> errorCallback = null)
    {
        Coroutiner.StartCoroutine(SubmitLeaderboardScoreInternal(leaderboard, score, playerProfileId, callback, errorCallback));
    }

    private static IEnumerator SubmitLeaderboardScoreInternal(Leaderboard leaderboard, int score, string playerProfileId, Action<Selrolor.Playlive.Entities.Score> callback, Action<Exception> errorCallback)
    {
        IRequest<Selrolor.Playlive.Entities.Score> request = null;
        try
        {
            // leaderboard.Id is read inside the try block, so a null leaderboard ends up in the
            // catch and is reported through errorCallback.
            request = Registry.ScoreRequestFactory.PrepareSubmitScoreRequest(leaderboard.Id, playerProfileId, score);
        }
        catch (Exception exception)
        {
            // A failure while building the request goes to errorCallback and to HandleErrors
            // separately. A server failure (below) hands errorCallback to HandleErrors instead.
            if (errorCallback != null)
                errorCallback(exception);

            PlayliveManager.Instance.HandleErrors(exception);
        }

        if (request != null)
        {
            yield return request.Send();

            if (request.IsSuccessful)
            {
                if (request.Result != null)
                {
                    if (callback != null)
                        callback(request.Result);
                }
                else
                {
                    if (errorCallback != null)
                        errorCallback(new Exception("Score result is null"));
                }
            }
            else
            {
                PlayliveManager.Instance.HandleErrors(request.Error, errorCallback);
            }
        }
    }

    public static void GetScoreOfPlayer(Leaderboard leaderboard, string playerProfileId, Action<Selrolor.Playlive.Entities.Score> callback, Action<Exception> errorCallback = null)
    {
        Coroutiner.StartCoroutine(GetScoreOfPlayerInternal(leaderboard, playerProfileId, callback, errorCallback));
    }

    private static IEnumerator GetScoreOfPlayerInternal(Leaderboard leaderboard, string playerProfileId, Action<Selrolor.Playlive.Entities.Score> callback, Action<Exception> errorCallback)
    {
        // Here leaderboard.Id is read outside any try, so a null leaderboard throws out of the
        // coroutine and neither callback runs.
        IRequest<Selrolor.Playlive.Entities.Score> request = Registry.ScoreRequestFactory.PrepareGetScoreRequest(leaderboard.Id, playerProfileId);

        yield return request.Send();

        if (request.IsSuccessful)
        {
            if (request.Result != null)
            {
                if (callback != null)
                    callback(request.Result);
            }
            else
            {
                if (errorCallback != null)
                    errorCallback(new Exception("Score result is null"));
            }
        }
        else
        {
            PlayliveManager.Instance.HandleErrors(request.Error, errorCallback);
        }
    }

    public static void GetLeaderboardScores(ScoreFilteringParameters parameters, Action<List<Selrolor.Playlive.Entities.Score>> callback, Action<Exception> errorCallback = null)
    {
        Coroutiner.StartCoroutine(GetLeaderboardScoresInternal(parameters, callback, errorCallback));
    }

    private static IEnumerator GetLeaderboardScoresInternal(ScoreFilteringParameters parameters, Action<List<Selrolor.Playlive.Entities.Score>> callback, Action<Exception> errorCallback)
    {
        // Which scores come back, and how many, depends entirely on the filtering parameters
        // passed in.
        IRequest<IList<Selrolor.Playlive.Entities.Score>> request = Registry.ScoreRequestFactory.PrepareGetScoresRequest(parameters);

        yield return request.Send();

        if (request.IsSuccessful)
        {
            if (request.Result != null)
            {
                if (callback != null)
                    callback(request.Result.ToList());
            }
            else
            {
                if (errorCallback != null)
                    errorCallback(new Exception("Scores result is null"));
            }
        }
        else
        {
            PlayliveManager.Instance.HandleErrors(request.Error, errorCallback);
        }
    }
}
