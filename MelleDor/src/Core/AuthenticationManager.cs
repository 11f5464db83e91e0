using System;
using System.Collections.Generic;
using System.Json;
using System.Net;
using MelleDor.BL.Managers;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;

namespace MelleDor.Core
{
    /// <summary>
    /// Logs an account in and out with the server and asks it for verification codes. The answer comes
    /// as VerificationCompleted (valid or refused, with the account and its practice on a login, and the
    /// name of the other app when the details belong to another app); a request that could not be made
    /// comes as RequestFailed. Both may arrive off the UI thread.
    /// </summary>
    public class AuthenticationManager
    {
        public delegate void VerificationCompletedEventHandler(object sender, bool valid, Account account, Practice practice, string redirect);

        public event VerificationCompletedEventHandler VerificationCompleted;

        public event EventHandler RequestFailed;

        /// <summary>Logs in with a birth date (as ToMyDate writes it) and the code the practice gave.</summary>
        public void Verify(string birthDate, string code, int termsTimestamp)
        {
            Login("/login", new Dictionary<string, object> { { "birthdate", birthDate }, { "code", code }, { "terms", termsTimestamp } }, birthDate);
        }

        /// <summary>Logs in with an e-mail address and the code sent to it.</summary>
        public void VerifyEmailPassword(string email, string code, int timestamp)
        {
            Login("/login/email", new Dictionary<string, object> { { "email", email }, { "code", code }, { "terms", timestamp } }, null);
        }

        /// <summary>Asks for a code by text message, for a birth date or a citizen service number (BSN) and a mobile number.</summary>
        public void RequestVerificationKey(string birthDateOrBsn, string mobile)
        {
            var key = ElfProef.IsValid(birthDateOrBsn) ? "bsn" : "birthdate";
            Request(Webservice.BaseUrlV1 + "/login/code", null, new Dictionary<string, object> { { key, birthDateOrBsn }, { "mobile", mobile } });
        }

        /// <summary>Asks for a code by e-mail and text message, for an e-mail address and a mobile number.</summary>
        public void RequestVerificationKeyEmailMobile(string email, string mobile)
        {
            Request(Webservice.BaseUrlV1 + "/login/code/email", null, new Dictionary<string, object> { { "email", email }, { "mobile", mobile } });
        }

        /// <summary>Ends the account's session on the server, then removes the account and its data from this device.</summary>
        public void Logout(Account account)
        {
            AdvanchedWebClient.GetJson<bool>(account, Webservice.BaseUrlV1 + "/logout",
                (sender, args) =>
                {
                    SyncDataManager.ClearOfflineData(account, true);
                    DAL.AccountRepository.Delete(account.Id);
                    VerificationCompleted?.Invoke(this, true, account, account.GetPractice(), null);
                },
                (sender, args) => RequestFailed?.Invoke(this, EventArgs.Empty),
                AdvanchedWebClient.HttpMethod.POST, new Dictionary<string, object>());
        }

        void Login(string path, Dictionary<string, object> parameters, string birthDate)
        {
            parameters.Add("device_id", DeviceInfo.GetDeviceID());
            parameters.Add("app_id", AppConfig.Current.AppID);
            AdvanchedWebClient.GetJson<JsonObject>(null, Webservice.BaseUrlV1 + path,
                (sender, args) =>
                {
                    var reply = (JsonObject)args.Object;
                    if (reply == null || !reply.ContainsKey("account"))
                    {
                        VerificationCompleted?.Invoke(this, false, null, null, (string)reply?["redirect"]);
                        return;
                    }
                    var practice = new Practice((JsonObject)reply["practice"]);
                    PracticeManager.Save(practice);
                    var account = new Account((JsonObject)reply["account"]) { PracticeId = practice.Id };
                    account.Birthday = birthDate ?? ((DateTime)reply["account"]["birthday"]).ToMyDate();
                    VerificationCompleted?.Invoke(this, true, account, practice, null);
                },
                Refused, AdvanchedWebClient.HttpMethod.POST, parameters);
        }

        void Request(string url, Account account, Dictionary<string, object> parameters)
        {
            AdvanchedWebClient.GetJson<bool>(account, url,
                (sender, args) => VerificationCompleted?.Invoke(this, (bool)args.Object, null, null, null),
                Refused, AdvanchedWebClient.HttpMethod.POST, parameters);
        }

        /// <summary>A refusal by the server counts as invalid details; anything else as a failed request.</summary>
        void Refused(object sender, AdvanchedWebClient.WebResponseEventArgs args)
        {
            if (args.Status == HttpStatusCode.Unauthorized || args.Status == HttpStatusCode.NotFound || args.Status == HttpStatusCode.Forbidden)
            {
                VerificationCompleted?.Invoke(this, false, null, null, null);
            }
            else
            {
                RequestFailed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
