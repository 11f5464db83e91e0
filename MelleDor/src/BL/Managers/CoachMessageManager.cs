using System;
using System.Collections.Generic;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;

namespace MelleDor.BL.Managers
{
    /// <summary>
    /// Messages a practitioner sends a client about an exercise program (the coach's motivation).
    /// </summary>
    public static class CoachMessageManager
    {
        /// <param name="account">The practitioner's account.</param>
        /// <param name="clientId">The client the message is for.</param>
        /// <param name="message">The text.</param>
        /// <param name="programId">The program the message is about.</param>
        public static void SendMessage(Account account, int clientId, string message, int programId, Action success, Action failed)
        {
            var parameters = new Dictionary<string, object>
            {
                { "client_id", clientId },
                { "program_id", programId },
                { "message", message }
            };
            AdvanchedWebClient.GetJson<bool>(account, Webservice.BaseUrlV1 + "/coachmessage",
                (sender, args) =>
                {
                    if (args.Object is bool sent && sent)
                    {
                        success?.Invoke();
                    }
                    else
                    {
                        failed?.Invoke();
                    }
                },
                (sender, args) => failed?.Invoke(),
                AdvanchedWebClient.HttpMethod.POST, parameters);
        }
    }
}
