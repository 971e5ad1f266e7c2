// Stand-in for ObdaRo.ObdaRoClient, the client of the support-ticket server. It answers on this
// machine, with no network. LinkSupportAccount keeps the e-mail; each
// ticket submitted after it is kept as one JSON line (time, email, subject, message) appended to
// a local file: the environment variable VALNODOR_SUPPORT, else "<PlayerPrefs file>.support" when
// VALNODOR_PLAYERPREFS is set, else only in memory (Tickets).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using ObdaRoShared;
using UnityEngine;

namespace ObdaRo
{
    public class ObdaRoClient
    {
        static readonly ObdaRoClient instance = new ObdaRoClient();
        public static ObdaRoClient Instance { get { return instance; } }

        /// <summary>Every ticket accepted in this process, one JSON line each.</summary>
        public readonly List<string> Tickets = new List<string>();
        string email;

        public void LinkSupportAccount(LinkSupportAccountRequest request, Action<ObdaRoResponse> onComplete)
        {
            email = request.Email;
            Debug.Log("ObdaRo: support account " + email);
            onComplete(new ObdaRoResponse());
        }

        public void SubmitSupportTicket(SubmitSupportTicketRequest request, Action<ObdaRoResponse> onComplete)
        {
            if (email == null)
            {
                onComplete(new ObdaRoResponse { Error = new ObdaRoResponseError { ErrorType = ObdaRoResponseError.ObdaRoError.NoSupportAccount } });
                return;
            }
            string ticket = JsonSerializer.Serialize(new Dictionary<string, string> {
                { "time", DateTime.UtcNow.ToString("o") }, { "email", email },
                { "subject", request.Subject }, { "message", request.Message } });
            Tickets.Add(ticket);

            string path = Environment.GetEnvironmentVariable("VALNODOR_SUPPORT");
            string prefs = Environment.GetEnvironmentVariable("VALNODOR_PLAYERPREFS");
            if (string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(prefs)) path = prefs + ".support";
            if (!string.IsNullOrEmpty(path)) File.AppendAllText(path, ticket + "\n");

            Debug.Log("ObdaRo: ticket accepted: " + request.Subject);
            onComplete(new ObdaRoResponse());
        }
    }
}
