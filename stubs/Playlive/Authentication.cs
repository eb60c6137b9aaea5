// Stand-in for the Playlive SDK login flow: a device guest account (credentials kept in PlayerPrefs,
// created on the stand-in server on first login), linking a social account (Facebook stand-in's
// user), and the session the registry then holds.
using System;
using System.Collections;
using Selrolor.Playlive.Entities;
using Selrolor.Playlive.Server;
using UnityEngine;

namespace Selrolor.Playlive.Services
{
    public class AuthenticationCanceled : PlayliveException
    {
        public AuthenticationCanceled(string message) : base(message) { }
    }

    public class AuthenticationProviderError : PlayliveException
    {
        public AuthenticationProviderError(string message) : base(message) { }
    }

    /// <summary>The social account already has an account of its own: the player must pick which progress to keep.</summary>
    public class ManualMergeRequired : PlayliveException
    {
        public ManualMergeRequired(string message) : base(message) { }
    }

    public abstract class LoginData
    {
    }

    public class EmailPasswordLoginData : LoginData
    {
        public string EmailAddress;
        public string Password;
        public string ApplicationId;

        public EmailPasswordLoginData(string emailAddress, string password, string applicationId)
        {
            EmailAddress = emailAddress;
            Password = password;
            ApplicationId = applicationId;
        }
    }

    public class OAuthProvider
    {
        public readonly string Value;
        public OAuthProvider(string value) { Value = value; }
    }

    public class MobileOAuthLoginData : LoginData
    {
        public string UserId;
        public string AccessToken;
        public OAuthProvider Provider;

        public MobileOAuthLoginData(string userId, string accessToken, OAuthProvider provider)
        {
            UserId = userId;
            AccessToken = accessToken;
            Provider = provider;
        }
    }

    public interface IEmailPasswordCredentialSource
    {
        void Load(out EmailPasswordLoginData credential);
        void Save(EmailPasswordLoginData credential);
    }

    /// <summary>The guest credentials, kept in PlayerPrefs per application id.</summary>
    public class PlayerPrefsEmailPasswordCredentialSource : IEmailPasswordCredentialSource
    {
        readonly string applicationId;
        public PlayerPrefsEmailPasswordCredentialSource(string applicationId) { this.applicationId = applicationId; }

        string Key(string what) { return "playlive_" + applicationId + "_" + what; }

        public void Load(out EmailPasswordLoginData credential)
        {
            string email = PlayerPrefs.GetString(Key("email"), null);
            string password = PlayerPrefs.GetString(Key("password"), null);
            credential = string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password) ? null : new EmailPasswordLoginData(email, password, applicationId);
        }

        public void Save(EmailPasswordLoginData credential)
        {
            PlayerPrefs.SetString(Key("email"), credential.EmailAddress);
            PlayerPrefs.SetString(Key("password"), credential.Password);
            PlayerPrefs.Save();
        }
    }

    /// <summary>The Facebook user the sign-in stand-in holds (none unless a test logs one in).</summary>
    public class FacebookCredentialsProvider
    {
        readonly string applicationId;
        public FacebookCredentialsProvider(string applicationId) { this.applicationId = applicationId; }

        public bool TryGetCredentials(out MobileOAuthLoginData credential, out Exception error)
        {
            Facebook.Unity.AccessToken token = Facebook.Unity.AccessToken.CurrentAccessToken;
            credential = token == null ? null : new MobileOAuthLoginData(token.UserId, token.TokenString, new OAuthProvider("facebook"));
            error = token == null ? new AuthenticationCanceled("Not logged in to Facebook") : null;
            return credential != null;
        }
    }

    public interface IGuestAccountCreator
    {
        IEnumerator Create(Action<EmailPasswordLoginData> onCreated, Action<Exception> onFail);
    }

    /// <summary>Creates (or finds) this device's guest account on the server.</summary>
    public class TemporaryAccountCreator : IGuestAccountCreator
    {
        readonly IAccountRequestFactory factory;
        public TemporaryAccountCreator(IAccountRequestFactory factory) { this.factory = factory; }

        public IEnumerator Create(Action<EmailPasswordLoginData> onCreated, Action<Exception> onFail)
        {
            IRequest<PlayerAccount> request = factory.PrepareCreateTemporaryAccountRequest(SystemInfo.deviceUniqueIdentifier);
            yield return request.Send();
            if (request.IsSuccessful)
                onCreated(new EmailPasswordLoginData(request.Result.Email, request.Result.Password, global::Selrolor.Playlive.Registry.ApplicationId));
            else
                onFail(request.Error);
        }
    }

    public interface ILoginFlow
    {
        Exception LoginError { get; }
        Exception PersistentAccountCreationError { get; }
        Exception PersistentAccountDisableError { get; }
        IEnumerator Login();
        IEnumerator PersistAccount();
        IEnumerator DisableAccountPersistence();
        IEnumerator ResumeMerging(LoginData drop, LoginData keep);
    }

    public class LoginFlow : ILoginFlow
    {
        readonly IEmailPasswordCredentialSource credentials;
        readonly SessionProvider sessions;
        readonly string applicationId;
        readonly IGuestAccountCreator guestCreator;

        public Exception LoginError { get; private set; }
        public Exception PersistentAccountCreationError { get; private set; }
        public Exception PersistentAccountDisableError { get; private set; }

        public LoginFlow(IEmailPasswordCredentialSource credentials, ISessionProvider sessionProvider, string applicationId, IGuestAccountCreator guestCreator)
        {
            this.credentials = credentials;
            sessions = (SessionProvider)sessionProvider;
            this.applicationId = applicationId;
            this.guestCreator = guestCreator;
        }

        /// <summary>Logs in with the stored guest credentials, creating the device's guest account first when there are none;
        /// a signed-in Facebook user linked to the account makes it a Facebook session.</summary>
        public IEnumerator Login()
        {
            LoginError = null;
            credentials.Load(out EmailPasswordLoginData credential);
            if (credential == null)
            {
                Exception error = null;
                yield return guestCreator.Create(c => credential = c, e => error = e);
                if (error != null) { LoginError = error; yield break; }
                credentials.Save(credential);
            }
            new FacebookCredentialsProvider(applicationId).TryGetCredentials(out MobileOAuthLoginData oauth, out Exception unused);
            var login = new PlayliveRequest<Session>(s => s.Login(credential.EmailAddress, credential.Password, oauth));
            yield return login.Send();
            if (login.IsSuccessful) sessions.Session = login.Result;
            else LoginError = login.Error;
        }

        /// <summary>Links the signed-in Facebook user to the session's account.</summary>
        public IEnumerator PersistAccount()
        {
            PersistentAccountCreationError = null;
            new FacebookCredentialsProvider(applicationId).TryGetCredentials(out MobileOAuthLoginData oauth, out Exception error);
            if (oauth == null) { PersistentAccountCreationError = error; yield break; }
            var request = new PlayliveRequest<Session>(s => s.LinkOAuth(oauth.Provider.Value, oauth.UserId, oauth.AccessToken));
            yield return request.Send();
            if (request.IsSuccessful) sessions.Session = request.Result;
            else PersistentAccountCreationError = request.Error;
        }

        public IEnumerator DisableAccountPersistence()
        {
            PersistentAccountDisableError = null;
            var request = new PlayliveRequest<Session>(s => s.UnlinkOAuth());
            yield return request.Send();
            if (request.IsSuccessful) sessions.Session = request.Result;
            else PersistentAccountDisableError = request.Error;
        }

        /// <summary>Continues after ManualMergeRequired: the progress of `drop` is dropped, the account of `keep` goes on (with the social account linked to it).</summary>
        public IEnumerator ResumeMerging(LoginData drop, LoginData keep)
        {
            PersistentAccountCreationError = null;
            MobileOAuthLoginData oauth = (keep as MobileOAuthLoginData) ?? (drop as MobileOAuthLoginData);
            EmailPasswordLoginData guest = (keep as EmailPasswordLoginData) ?? (drop as EmailPasswordLoginData);
            if (oauth == null || guest == null) { PersistentAccountCreationError = new AuthenticationCanceled("Missing credentials to merge"); yield break; }
            bool keepGuest = keep is EmailPasswordLoginData;
            var request = new PlayliveRequest<Session>(s => s.MergeOAuth(oauth.Provider.Value, oauth.UserId, oauth.AccessToken, guest.EmailAddress, keepGuest));
            yield return request.Send();
            if (request.IsSuccessful) sessions.Session = request.Result;
            else PersistentAccountCreationError = request.Error;
        }
    }
}

namespace Selrolor.Playlive.Server
{
    public partial class PlayliveServer
    {
        Session NewSession(PlayerAccount account, string provider, string token)
        {
            var session = new Session { Id = NewId(), AccountId = account.Id, Created = Now };
            if (provider != null)
            {
                session.Properties["oauth_provider_name"] = provider;
                session.Properties["access_token"] = token;
            }
            state.Sessions.Add(session);
            return session;
        }

        public Session LinkOAuth(string provider, string userId, string token)
        {
            PlayerAccount account = Caller();
            AccountOAuth link = state.OAuths.Find(o => o.ProviderName == provider && o.UserId == userId);
            if (link != null && link.AccountId != account.Id)
                throw new Services.ManualMergeRequired("This " + provider + " user already has progress");
            if (link == null) state.OAuths.Add(new AccountOAuth { AccountId = account.Id, UserId = userId, ProviderName = provider });
            return NewSession(account, provider, token);
        }

        public Session UnlinkOAuth()
        {
            PlayerAccount account = Caller();
            state.OAuths.RemoveAll(o => o.AccountId == account.Id);
            return NewSession(account, null, null);
        }

        /// <summary>Links the social user to the kept account; the device's guest login then also opens the kept account.</summary>
        public Session MergeOAuth(string provider, string userId, string token, string guestEmail, bool keepGuest)
        {
            Caller();
            PlayerAccount guest = state.Accounts.Find(a => a.Email == guestEmail);
            AccountOAuth link = state.OAuths.Find(o => o.ProviderName == provider && o.UserId == userId);
            if (guest == null || link == null) throw new UndefinedObjectException("Nothing to merge");
            PlayerAccount kept = keepGuest ? guest : state.Accounts.Find(a => a.Id == link.AccountId);
            if (keepGuest) link.AccountId = guest.Id;
            else { kept.Email = guest.Email; kept.Password = guest.Password; kept.DeviceId = guest.DeviceId; state.Accounts.Remove(guest); }
            return NewSession(kept, provider, token);
        }
    }
}
