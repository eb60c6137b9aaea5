/*
 * Wraps player profile requests as coroutines: fetch the account's profile, create one from a
 * template, check whether a team name is free, and update a profile. The instance methods return
 * IEnumerators for the caller to run, while the static GetProfiles starts its own coroutine on
 * Coroutiner. The fetch and create methods read the account id from
 * Registry.SessionProvider.Session, so a session must exist before they run.
 */
using System;
using System.Collections;

using Selrolor.Playlive.Request;
using Selrolor.Playlive;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Logging;
using System.Collections.Generic;

using Selrolor.Playlive.Services;
using System.Linq;

using Selrolor.Playlive.Protocol;
using Selrolor.TdF;
using Selrolor.CrossPromo.CrossPromoInternal;

public class PlayliveProfileRequests
{

    /// <summary>
    /// New profiles are created from this template label.
    /// </summary>
    private const string PROFILE_TEMPLATE_NAME = "default_profile";

    public IEnumerator GetProfileCoroutine(Action<Profile> onSuccess, Action<Exception> onFail)
    {
        //Get all player account profiles - we expect only one here
        //Account id is fetched from session object, which is stored when login process is finished
        IRequest<IList<Profile>> profileRequest = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(Registry.SessionProvider.Session.AccountId);
        yield return profileRequest.Send();

        if (profileRequest.IsSuccessful)
        {
            //Trigger callback with completion status as result
            if (onSuccess != null)
                onSuccess(profileRequest.Result.Count > 0 ? profileRequest.Result[0] : null);                
        }
        else
        {
            // onFail is called without a null check, so callers pass one.
            onFail(profileRequest.Error);
        }
    }


    public IEnumerator CreateProfileCoroutine(Action<Profile> onSuccess, Action<Exception> onFail)
    {

        // A new profile gets the session's account id, the name "None" and the default template.
        Profile profile = new Profile();
        profile.AccountId = Registry.SessionProvider.Session.AccountId;
        profile.Name = "None";
        profile.TemplateLabel = PROFILE_TEMPLATE_NAME;

        IRequest<Profile> profileRequest = null;

        try
        {
            profileRequest = Registry.ProfileRequestFactory.PrepareCreateProfileRequest(profile);
        }
        catch (Exception ex)
        {
			// Errors go to onFail when one is given and to HandleErrors otherwise, never to both.
			if (onFail != null)
				onFail (ex);
			else
				PlayliveManager.Instance.HandleErrors(ex, null);
        }

        if (profileRequest != null)
        {
            yield return profileRequest.Send();

            if (profileRequest.IsSuccessful)
            {
                if (onSuccess != null)
                    onSuccess(profileRequest.Result);
            }
            else
            {
                // Same routing as the catch above.
                if (onFail != null)
                    onFail (profileRequest.Error);
                else
                    PlayliveManager.Instance.HandleErrors(profileRequest.Error, null);
            }
        }
    }

    public IEnumerator CheckTeamNameCoroutine(string teamName, Action<bool> onSuccess, Action<Exception> onFail)
    {

        ProfileCriteria criteria = new ProfileCriteria();

        //EXAMPLE-SAMPLE: Criteria for Profile Filtering For only one profile - team name
        criteria.Filters.Add("UniqueTeamName", new Selrolor.Playlive.Filter { Value = teamName, Operator = new FilterOperator("equals"), PropertyCastType = null });

        IRequest<IList<Profile>> profileRequest = null;
        try
        {
            profileRequest = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(criteria);
        }

        catch (Exception ex)
        {
            if (onFail != null)
                onFail (ex);
            else
                PlayliveManager.Instance.HandleErrors(ex, null);
        }

        if (profileRequest != null)
        {
            yield return profileRequest.Send();
        
            if (profileRequest.IsSuccessful)
            {
                if (onSuccess != null)
                    onSuccess (profileRequest.Result.Count == 0);
            }
            else
            {
                // With no onFail given, a server failure is not reported anywhere.
                if (onFail != null)
                    onFail (profileRequest.Error);
            }
        }
    }

    public IEnumerator UpdateProfileCoroutine(Profile playerProfile, Action onSuccess, Action<Exception> onFail)
    {
        // Removes "inventory_id" from the caller's own Properties object before sending, so the
        // key is gone from that object afterwards too.
        if (playerProfile.Properties.ContainsKey("inventory_id"))
            playerProfile.Properties.Remove("inventory_id");

        IRequest<bool?> profileRequest = Registry.ProfileRequestFactory.PrepareUpdateProfileRequest(playerProfile.Id, playerProfile, null);
        yield return profileRequest.Send();

        if (profileRequest.IsSuccessful)
        {
            // Counts as success only if the nullable bool has a value and that value is true. Null
            // or false turns into a new failure exception.
            if (profileRequest.Result != null && profileRequest.Result != null && profileRequest.Result.Value)
            {
                if (onSuccess != null)
                    onSuccess ();
            }
            else
            {
                onFail (new Exception ("[Playlive Manager] Profile update failed"));
            }
        }
        else
        {
            onFail (profileRequest.Error);
        }
    }

    /// <summary>
    /// Unlike the instance methods, this starts the coroutine itself and returns right away.
    /// </summary>
    public static void GetProfiles(ProfileCriteria criteria, Action<List<Profile>> callback, Action<Exception> errorCallback)
    {
        Coroutiner.StartCoroutine(GetProfilesInternal(criteria, callback, errorCallback));
    }

    private static IEnumerator GetProfilesInternal(ProfileCriteria criteria, Action<List<Profile>> callback, Action<Exception> errorCallback)
    {
        IRequest<IList<Profile>> request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(criteria);

        yield return request.Send();


        if (request.IsSuccessful)
        {
            // A successful request with a null Result goes to errorCallback and never to
            // HandleErrors.
            if (request.Result != null)
            {
                if (callback != null)
                    callback(request.Result.ToList());
            }
            else
            {
                if (errorCallback != null)
                    errorCallback(new Exception("Profiles result is null"));
            }
        }
        else
        {
            PlayliveManager.Instance.HandleErrors(request.Error, errorCallback);
        }
    }

}
