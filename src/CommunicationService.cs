/*
 * Reads queued communication items, works out each item's recipients, and sends each recipient
 * group through the provider selected by the item's API detail code. Send and CampaignSend follow
 * the same path: fetch or accept a queue, resolve addresses with GetRecipient, insert an
 * unsubscribe value for each recipient group, drop bodies with unresolved {{...}} keys or with no
 * recipients, then dispatch. The provider methods build a request from the QueueItem, put the
 * reply or error text in item.Response, and log it under the caller's logCode, to the normal or
 * campaign log. Failures are mostly reported to support addresses by a Mailgun message built from
 * configuration. The QueueItem is changed in place, so its To, CC, BCC, Body and Response hold
 * only the latest send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using Violet.API.Security;
using Violet.Communication.BusinessLogicLayer.Events;
using Violet.Communication.Models;
using Violet.Communication.Models.ChatMode.MicrosoftTeamsChat;
using Violet.Communication.Models.CMWorkplace;
using Violet.Communication.Models.Configuration;
using Violet.Communication.Models.Emails;
using Violet.Communication.Models.Emails.Azure;
using Violet.Communication.Models.Emails.Mailgun;
using Violet.Communication.Models.Emails.NetCore;
using Violet.Communication.Models.Emails.Pepipost;
using Violet.Communication.Models.PushNotifications.Firebase;
using Violet.Communication.Models.PushNotifications.Kapture;
using Violet.Communication.Models.PushNotifications.OneSignal;
using Violet.Communication.Models.Queue;
using Violet.Communication.Models.SMS.AclMobile;
using Violet.Communication.Models.SMS.BRITEDOR;
using Violet.Communication.Models.SMS.DoveSoft;
using Violet.Communication.Models.SMS.GupShup;
using Violet.Communication.Models.SMS.MuleSoft;
using Violet.Communication.Models.SMS.NetCore;
using Violet.Communication.Models.SMS.OTPZone;
using Violet.Communication.Models.SMS.RouteMobile;
using Violet.Communication.Models.SMS.ElvonexSMS;
using Violet.Communication.Models.SMS.Wizhcomm;
using Violet.Communication.Models.WhatsApp.Chat360;
using Violet.Communication.Models.WhatsApp.Interakt;
using Violet.Communication.Models.WhatsApp.MayTapi;
using Violet.Communication.Models.WhatsApp.Twilio;
using Violet.Communication.Models.WhatsApp.waultimate;

namespace Violet.Communication.Services
{
    /// <summary>
    /// Holds Mailgun settings from configuration, used for support and service notices, and a list
    /// of random pause lengths. Every EventProcessing_BL it creates gets the same configuration and
    /// connectionString. Dispose is empty, so wrapping an instance in using releases nothing.
    /// </summary>
    public class CommunicationService : IDisposable
    {
        /// <summary>
        /// Passed on to every EventProcessing_BL and to the email, chat and SMTP senders whose
        /// constructors take configuration, so they read the same settings.
        /// </summary>
        readonly IConfiguration configuration;
        /// <summary>
        /// Holds the connectionName given to the constructor without change. Every
        /// EventProcessing_BL created here receives it, so the empty-string default is passed on as
        /// an empty string.
        /// </summary>
        string connectionString;
        /// <summary>
        /// Static, so all instances share it. It picks which _delayOptions entry to wait on before
        /// each number in the paced WhatsApp branch.
        /// </summary>
        private static readonly Random _random = new Random();

        /// <summary>
        /// These three Mailgun values come from configuration and serve only SendExceptionMail and
        /// the start, stop and error service mails. Provider sends take their credentials from
        /// APIDetail instead.
        /// </summary>
        readonly string mailgunAPI;
        readonly string mailgunDomain;
        readonly string mailgunKey;
        /// <summary>
        /// Sender address for the support and service notices built in this class.
        /// </summary>
        readonly string fromEmail;
        /// <summary>
        /// to, cc and bcc address only the service start, stop and error mails. Per-item failure
        /// notices use the item's SupportEmailID, SupportManager and ResponsibleDeveloper.
        /// </summary>
        readonly string to;
        readonly string cc;
        readonly string bcc;
        /// <summary>
        /// Pause lengths in milliseconds. Before each number in the paced WhatsApp branch, one
        /// entry is picked uniformly at random and waited on.
        /// </summary>
        private readonly int[] _delayOptions;
        /// <summary>
        /// The "Yes" initializers do not survive construction. The constructor reads both keys from
        /// IConfiguration, whose indexer returns null for a missing key, and that turns the mails
        /// off. The checks later compare against "Yes" exactly, so "yes" also turns them off.
        /// </summary>
        string sendExceptionalMail = "Yes";
        string sendInformationalMail = "Yes";

        /// <summary>
        /// Reads the notice settings and pause options once. It also changes process-wide
        /// ServicePointManager state, which affects every HttpWebRequest-based call in the process,
        /// not only this instance.
        /// </summary>
        public CommunicationService(IConfiguration iconfiguration, string connectionName = "")
        {
            configuration = iconfiguration;
            connectionString = connectionName;
            mailgunAPI = iconfiguration["MailgunAPI"];
            mailgunDomain = iconfiguration["MailgunDomain"];
            mailgunKey = iconfiguration["MailgunKey"];
            fromEmail = iconfiguration["FromEmail"];
            to = iconfiguration["To"];
            cc = iconfiguration["CC"];
            bcc = iconfiguration["BCC"];
            sendExceptionalMail = iconfiguration["SendExceptionalMail"];
            sendInformationalMail = iconfiguration["SendInformationalMail"];
            // Adds a handler to the static certificate validation callback that accepts a server
            // certificate only when .NET reports SslPolicyErrors.None. Because += is used, each
            // new instance adds one more handler to the same callback.
            ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            // Allows TLS 1.2 or 1.3 for the whole process. SendExceptionMail and the three service
            // mails later set TLS 1.2 alone, so the setting in force depends on which of them ran
            // last.
            ServicePointManager.SecurityProtocol =  SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            // read from config
            var section = iconfiguration.GetSection("DelaySettings:DelayOptions");
            // Collects the parsed pause values before they are fixed into the readonly array.
            var list = new List<int>();

            // When the section exists, each child value that parses as an int is kept, in
            // configuration order, and any other value is dropped without a message. For example,
            // children "20000", "abc" and "40000" give [20000, 40000].
            if (section.Exists())
            {
                foreach (var item in section.GetChildren())
                {
                    if (int.TryParse(item.Value, out int val))
                    {
                        list.Add(val);
                    }
                }
            }
            else
            {
                // Without the section, the defaults are 30000 and 45000 ms, so each paced send
                // waits either 30 or 45 seconds.
                list.Add(30000);
                list.Add(45000);
            }

            // Fixed at construction, so later configuration changes do not reach an existing
            // instance.
            _delayOptions = list.ToArray();
        }

        /// <summary>
        /// Processes one batch of queued items. communicationMode, domainID, threadID and
        /// serviceCheck go to GetQueue. mode goes to the branches that need it. bodyCheck decides
        /// whether leftover {{...}} keys stop a send. A non-null queueItem skips the database
        /// fetch.
        /// </summary>
        public void Send(IList<APIDetail> aPIs, Guid communicationMode, string mode, long domainID, string threadID, bool serviceCheck = true, bool bodyCheck = true, IList<QueueItem> queueItem = null)
        {
            IList<QueueItem> queueItems;
            // With no list given, the queue is read through a short-lived EventProcessing_BL that
            // is disposed before any sending starts. Guid.Empty is passed as the second GetQueue
            // argument.
            if (queueItem == null)
            {
                using (EventProcessing_BL eventProcessing_BL = new EventProcessing_BL(configuration, connectionString))
                {
                    queueItems = eventProcessing_BL.GetQueue(communicationMode, Guid.Empty, domainID, threadID, serviceCheck);
                }
            }
            else
            {
                // A list supplied by the caller is used as is. Its items are changed in place by
                // the loop below, so the caller sees the final To, Body and Response values.
                queueItems = queueItem;
            }

            // With nothing queued, the thread blocks for 900 ms and the method then returns,
            // because the loop below has no items.
            if (queueItems.Count == 0)
            {
                Thread.Sleep(900);
            }

            foreach (QueueItem item in queueItems)
            {
                // Picks the first API detail whose APIDetails_Code equals the item's. The dispatch
                // below reads ServiceProvider and Mode from it, and the exception notice reads its
                // ServiceProvider.
                APIDetail aPIDetail = aPIs.Where(x => x.APIDetails_Code == item.APIDetails_Code).FirstOrDefault();

                // Turns the raw, encoded To, CC and BCC strings into plain comma lists, minus
                // unsubscribed addresses. It returns an official group and, only under the
                // separate strategy, a personal group.
                Recipient appliedReceipient = GetRecipient(item.To, item.CC, item.BCC, item.EmailStrategy, item.From, item.Ref_Domain_ID);
                // The template is kept here because item.Body is overwritten for each recipient
                // group, and every group must substitute from the untouched original.
                string OriginalBody = item.Body;
                // Each ToCcBcc in this list becomes its own dispatch with its own logCode. The
                // strategy test below is an exact, case-sensitive string comparison, while
                // GetRecipient ignores case.
                List<ToCcBcc> toCcBccs = new List<ToCcBcc>();
                // Under this strategy every address gets its own message. Only To is carried
                // across, so CC and BCC are empty for these sends, and a group without To is
                // skipped.
                if (item.EmailStrategy == "Separate email TO Multiple IDs")
                {
                    if (appliedReceipient.officialAddress != null && !string.IsNullOrWhiteSpace(appliedReceipient.officialAddress.To))
                    {
                        foreach (var tovalue in appliedReceipient.officialAddress.To.Split(','))
                        {
                            toCcBccs.Add(new ToCcBcc() { To = tovalue });
                        }
                    }
                    if (appliedReceipient.personalAddress != null && !string.IsNullOrWhiteSpace(appliedReceipient.personalAddress.To))
                    {
                        foreach (var tovalue in appliedReceipient.personalAddress.To.Split(','))
                        {
                            toCcBccs.Add(new ToCcBcc() { To = tovalue });
                        }
                    }
                }
                else
                {
                    // Here each address group is sent as one unit with its To, CC and BCC. An
                    // unrecognised strategy leaves both groups null, so the list stays empty and
                    // the item is skipped with no log row.
                    if (appliedReceipient.officialAddress != null)
                    {
                        toCcBccs.Add(appliedReceipient.officialAddress);
                    }
                    if (appliedReceipient.personalAddress != null)
                    {
                        toCcBccs.Add(appliedReceipient.personalAddress);
                    }
                }
                // Each group's fields are copied onto the shared item. Blank values become
                // string.Empty, so the later recipient check can use IsNullOrEmpty, and no value
                // from a previous group remains.
                foreach (var toCcBcc in toCcBccs)
                {
                    // A new logCode is created for each group. It keys this group's log rows and
                    // is also the value encrypted into the unsubscribe link, which ties the link
                    // to this particular send.
                    Guid logCode = Guid.NewGuid();
                    if (!string.IsNullOrWhiteSpace(toCcBcc.To))
                    {
                        item.To = toCcBcc.To;
                    }
                    else
                    {
                        item.To = string.Empty;
                    }
                    if (!string.IsNullOrWhiteSpace(toCcBcc.CC))
                    {
                        item.CC = toCcBcc.CC;
                    }
                    else
                    {
                        item.CC = string.Empty;
                    }
                    if (!string.IsNullOrWhiteSpace(toCcBcc.BCC))
                    {
                        item.BCC = toCcBcc.BCC;
                    }
                    else
                    {
                        item.BCC = string.Empty;
                    }

                    // The logCode string is encrypted with the item's key, then URL-encoded three
                    // times in a row. Each round escapes the percent signs made by the round
                    // before: "+" becomes "%2b", then "%252b", then "%25252b".
                    var encryptedValue = HttpUtility.UrlEncode(HttpUtility.UrlEncode(HttpUtility.UrlEncode(ClsEncryption.EncryptString(logCode.ToString(), item.EncryptionKey))));
                    // Maps each placeholder text to its replacement. Only the unsubscribe key is
                    // defined, and its value changes for each group.
                    var replacements = new Dictionary<string, string>
                    {
                        { "{{User_Unsubscribe_Link}}", encryptedValue },
                        // Add more placeholders and their corresponding values as needed
                    };
                    // Builds a single alternation from the keys inside a named group. With one key
                    // this is "(?<placeholder>{{User_Unsubscribe_Link}})". .NET reads these braces
                    // literally because they do not form a quantifier. The keys are not escaped,
                    // so any key added later is read as regex syntax.
                    string pattern = "(?<placeholder>" + string.Join("|", replacements.Keys) + ")";
                    // Receives item.Extras parsed as a Guid when a body fails the key check. That
                    // Guid names the campaign log row whose fail flag is updated.
                    Guid campaignLogCode = Guid.Empty;
                    // Always starts from OriginalBody, so the previous group's link is never
                    // carried into this one. The evaluator looks up the matched text in the
                    // dictionary, and because no IgnoreCase option is set, only exact-case keys
                    // are replaced. ExplicitCapture still keeps the named group.
                    item.Body = Regex.Replace(OriginalBody, pattern, m =>
                    {
                        return replacements[m.Groups["placeholder"].Value];
                    }, RegexOptions.ExplicitCapture);

                    // After substitution, any "{{" together with any "}}" in the body counts as an
                    // unresolved key. The two need not belong to the same placeholder: a stray
                    // pair anywhere in the body also fails the check.
                    if (!string.IsNullOrWhiteSpace(item.Body) && item.Body.Contains("{{") && item.Body.Contains("}}"))
                    {
                        // When bodyCheck is false, the body is sent with the leftover markers as
                        // they are.
                        if (bodyCheck)
                        {
                            item.Response = "Invalid Mail Body";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                try
                                {
                                    // Marks the campaign row as failed when Extras holds a Guid.
                                    // Any error in that update is swallowed, so logging and the
                                    // support notice still happen.
                                    if (Guid.TryParse(item.Extras, out campaignLogCode))
                                    {
                                        eventProcessing.UpdateFailFlag(campaignLogCode, item.Response);
                                    }
                                }
                                catch { }
                                // Recipients are switched to the support contacts before logging,
                                // so the log row records the support addresses instead of the real
                                // recipients.
                                item.To = item.SupportEmailID;
                                item.CC = item.SupportManager;
                                item.BCC = item.ResponsibleDeveloper;
                                try
                                {
                                    // Collects the unresolved key names. For "Hi {{Name}}, code
                                    // {{Code}}", splitting on "{{" gives "Hi ", "Name}}, code "
                                    // and "Code}}", which yields the keys Name and Code. The
                                    // response becomes "Invalid Mail Body Key not replaced :
                                    // Name,Code".
                                    List<string> listValue = new List<string>();
                                    foreach (var val in item.Body.Split("{{"))
                                    {
                                        if (val.Contains("}}"))
                                        {
                                            listValue.Add(val.Split("}}")[0]);
                                        }
                                    }
                                    item.Response = item.Response + " Key not replaced : " + string.Join(",", listValue);

                                }
                                catch { }
                                // Logs first, then sends the notice. SendExceptionMail updates the
                                // same fail flag again, with the message "Key not replaced".
                                // continue skips only this group; the next group starts again from
                                // OriginalBody.
                                eventProcessing.AddInLogs(item, logCode);
                                SendExceptionMail(item, new Exception("Key not replaced"), aPIDetail.ServiceProvider);
                                continue;
                            }
                        }
                    }
                    // If all three fields are empty, there is nowhere to send, so a row is logged
                    // and the group is skipped. The earlier normalisation makes IsNullOrEmpty
                    // enough here.
                    if (string.IsNullOrEmpty(item.To) && string.IsNullOrEmpty(item.CC) && string.IsNullOrEmpty(item.BCC))
                    {
                        item.Response = "Invalid recipients";
                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                        {
                            eventProcessing.AddInLogs(item, logCode);
                            continue;
                        }
                    }
                    // The provider is chosen by a case-insensitive match on ServiceProvider, and
                    // the first match wins. A provider string that matches no branch sends nothing
                    // and writes no log row for the group.
                    if (string.Equals(aPIDetail.ServiceProvider, "MailGun", StringComparison.OrdinalIgnoreCase))
                    {
                        // Email branches pass the whole group in one call, with To, CC and BCC as
                        // comma lists.
                        SendFromMailgun(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "MicrosoftOffice365", StringComparison.OrdinalIgnoreCase))
                    {
                        SendFromAzure(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "SendGrid", StringComparison.OrdinalIgnoreCase))
                    {
                        SendFromSendGrid(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "OTPZone", StringComparison.OrdinalIgnoreCase))
                    {
                        // Per-number branches require a non-blank To, even when CC or BCC have
                        // values, because only To is split and sent.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        // Example: To "111,222" makes two calls, with To set to "111" and then
                        // "222". Both share one logCode, and item.To is left at "222". Values are
                        // not trimmed, so "111, 222" sends " 222".
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromOTPZone(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "SMTP", StringComparison.OrdinalIgnoreCase))
                    {
                        // The SMTP sender sends and logs only when the API detail's extra column
                        // is in use.
                        SendFromSMTP(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Violet Alvano Private Limited", StringComparison.OrdinalIgnoreCase))
                    {
                        // For the in-house provider string, an API detail whose Mode is
                        // "Announcements" (any case) goes to the announcement store. Any other
                        // Mode creates an in-app notification. Neither sends over the network from
                        // here.
                        if (string.Equals(aPIDetail.Mode, "Announcements", StringComparison.OrdinalIgnoreCase))
                        {
                            SendAnnouncements(item, logCode);
                        }
                        else
                        {
                            SendInAppNotification(item, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "DoveSoft", StringComparison.OrdinalIgnoreCase))
                    {
                        // This SMS branch also passes mode, which its sender uses to select the
                        // WhatsApp account usage ahead of the other categories.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromDoveSoft(item, aPIDetail, logCode, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "GupShup", StringComparison.OrdinalIgnoreCase))
                    {
                        // mode is passed along here, but this SMS sender builds its request from
                        // only the number and the body.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromGupShup(item, aPIDetail, logCode, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "BRITEDOR", StringComparison.OrdinalIgnoreCase))
                    {
                        // Another SMS branch that splits per number and passes mode to its sender.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromBRITEDOR(item, aPIDetail, logCode, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "OneSignal", StringComparison.OrdinalIgnoreCase))
                    {
                        // The push branch passes the whole To string in one call. Its sender
                        // treats To as the subscriber target and logs "Invalid player id" when it
                        // is blank.
                        SendFromOneSignal(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Pepipost", StringComparison.OrdinalIgnoreCase))
                    {
                        // Email branch that sends To as one personalization, in a single call per
                        // group.
                        SendFromPepipost(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "RouteMobile", StringComparison.OrdinalIgnoreCase))
                    {
                        // One SMS request per number, with item.From as the source.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromRouteMobile(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "NetCore", StringComparison.OrdinalIgnoreCase))
                    {
                        // One SMS request per number, with item.From as the sender id.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromNetCore(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "AclMobile", StringComparison.OrdinalIgnoreCase))
                    {
                        // One SMS request per number, with item.From as the sender.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromAclMobile(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Wizhcomm", StringComparison.OrdinalIgnoreCase))
                    {
                        // One SMS request per number. This sender receives only the number and the
                        // body.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string phoneNumber in item.To.Split(','))
                        {
                            item.To = phoneNumber;
                            SendFromWizhcomm(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Twilio", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each number goes to the Twilio sender, which sends only numbers that
                        // start with "+". Any other number is logged with no send attempt.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string mobileNumber in item.To.Split(','))
                        {
                            item.To = mobileNumber;
                            SendFromTwilio(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "CMWorkplace", StringComparison.OrdinalIgnoreCase))
                    {
                        // One call with the whole item. The workplace sender reads the recipients
                        // from the item itself.
                        SendFromCMWorkplace(item, aPIDetail, logCode);
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Firebase", StringComparison.OrdinalIgnoreCase))
                    {
                        // Device tokens are split on commas, and each occurrence of the fixed
                        // dollar-delimited marker is turned back into a colon. A token written as
                        // abc, marker, def is sent as "abc:def".
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string deviceID in item.To.Split(','))
                        {
                            item.To = deviceID.Replace("$VIOLET$", ":");
                            SendFromFirebase(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "NetCoreEmail", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each address becomes its own email request, so the recipients of one
                        // group do not see each other.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string email in item.To.Split(','))
                        {
                            item.To = email;
                            SendFromNetCoreMail(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "MuleSoft", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each number must parse as a 64-bit integer in the sender. isCampaign
                        // false routes its log to AddInLogs.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string mobileNumber in item.To.Split(','))
                        {
                            item.To = mobileNumber;
                            SendFromMuleSoft(item, aPIDetail, logCode, false, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "MicrosoftTeamsChat", StringComparison.OrdinalIgnoreCase))
                    {
                        // One chat message per team member identifier, each sent as the
                        // ToRecipient of a separate request.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string TeamMemberUser in item.To.Split(','))
                        {
                            item.To = TeamMemberUser;
                            SendMicrosoftTeamsChat(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Interakt", StringComparison.OrdinalIgnoreCase))
                    {
                        // The sender adds the "91" prefix to numbers of 10 characters or fewer,
                        // then registers the user before sending.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string MobileNumber in item.To.Split(','))
                        {
                            item.To = MobileNumber;
                            SendFromInterakt(item, aPIDetail, logCode, false, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Kapture", StringComparison.OrdinalIgnoreCase))
                    {
                        // One push request per employee code. item.Extras supplies the request
                        // type.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string employee_code in item.To.Split(','))
                        {
                            item.To = employee_code;
                            SendFromKapture(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "Chat360", StringComparison.OrdinalIgnoreCase))
                    {
                        // Numbers of up to 10 characters get "91" in front, and longer ones are
                        // sent as they are. "9876543210" becomes "919876543210"; "919876543210"
                        // (12 characters) stays the same.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string MobileNumber in item.To.Split(','))
                        {
                            if (MobileNumber.Length <= 10)
                            {
                                item.To = "91" + MobileNumber;

                            }
                            else
                            {
                                item.To = MobileNumber;
                            }
                            SendFromChat360(item, aPIDetail, logCode, false, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "MayTapi", StringComparison.OrdinalIgnoreCase))
                    {
                        // The sender adds "91" only when the number is exactly 10 characters long,
                        // which is narrower than the rule in the branch above.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string MobileNumber in item.To.Split(','))
                        {
                            item.To = MobileNumber;
                            SendFromMayTapi(item, aPIDetail, logCode, false, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "waultimate", StringComparison.OrdinalIgnoreCase))
                    {
                        // Numbers are sent in this branch only after a pause.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string MobileNumber in item.To.Split(','))
                        {
                            item.To = MobileNumber;
                            // Blocks the calling thread for a random entry of _delayOptions before
                            // each number. With the defaults, three numbers take between 90 and
                            // 135 seconds before the last send.
                            Task.Delay(_delayOptions[_random.Next(0, _delayOptions.Length)]).GetAwaiter().GetResult();
                            SendFromWaultiMate(item, aPIDetail, logCode, false, mode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "ElvonexSMS", StringComparison.OrdinalIgnoreCase))
                    {
                        // One SMS per number, with item.From as the client name sent in the
                        // request header details.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string MobileNumber in item.To.Split(','))
                        {
                            item.To = MobileNumber;
                            SendFromElvonexSMS(item, aPIDetail, logCode);
                        }
                    }
                    else if (string.Equals(aPIDetail.ServiceProvider, "ElvonexMFSMS", StringComparison.OrdinalIgnoreCase))
                    {
                        // Like the branch above, but the body is parsed as a JSON OTP request and
                        // sent through SendMF.
                        if (string.IsNullOrWhiteSpace(item.To))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.AddInLogs(item, logCode);
                                continue;
                            }
                        }
                        foreach (string MobileNumber in item.To.Split(','))
                        {
                            item.To = MobileNumber;
                            SendFromElvonexMFSMS(item, aPIDetail, logCode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Campaign version of Send. It reads from the campaign queue and does not pause when the
        /// queue is empty. Blank To values are skipped under the separate strategy, and every
        /// outcome goes to CampaignAddInLogs.
        /// </summary>
        public void CampaignSend(IList<APIDetail> aPIs, Guid communicationMode, string mode, long domainID, string threadID, bool serviceCheck = true, bool bodyCheck = true, IList<QueueItem> queueItem = null)
        {
            // Same source rules as Send, but the queue comes from CampaignGetQueue.
            IList<QueueItem> queueItems;
            if (queueItem == null)
            {
                using (EventProcessing_BL eventProcessing_BL = new EventProcessing_BL(configuration, connectionString))
                {
                    queueItems = eventProcessing_BL.CampaignGetQueue(communicationMode, Guid.Empty, domainID, threadID, serviceCheck);
                }
            }
            else
            {
                queueItems = queueItem;
            }
            // There is no 900 ms pause here, so an empty queue returns at once.
            foreach (QueueItem item in queueItems)
            {
                APIDetail aPIDetail = aPIs.Where(x => x.APIDetails_Code == item.APIDetails_Code).FirstOrDefault();

                Recipient appliedReceipient = GetRecipient(item.To, item.CC, item.BCC, item.EmailStrategy, item.From, item.Ref_Domain_ID);
                string OriginalBody = item.Body;
                List<ToCcBcc> toCcBccs = new List<ToCcBcc>();
                // Expansion is the same as in Send, with a single To address per entry under the
                // separate strategy.
                if (item.EmailStrategy == "Separate email TO Multiple IDs")
                {
                    if (appliedReceipient.officialAddress != null && !string.IsNullOrWhiteSpace(appliedReceipient.officialAddress.To))
                    {
                        foreach (var tovalue in appliedReceipient.officialAddress.To.Split(','))
                        {
                            toCcBccs.Add(new ToCcBcc() { To = tovalue });
                        }
                    }
                    if (appliedReceipient.personalAddress != null && !string.IsNullOrWhiteSpace(appliedReceipient.personalAddress.To))
                    {
                        foreach (var tovalue in appliedReceipient.personalAddress.To.Split(','))
                        {
                            toCcBccs.Add(new ToCcBcc() { To = tovalue });
                        }
                    }
                }
                else
                {
                    if (appliedReceipient.officialAddress != null)
                    {
                        toCcBccs.Add(appliedReceipient.officialAddress);
                    }
                    if (appliedReceipient.personalAddress != null)
                    {
                        toCcBccs.Add(appliedReceipient.personalAddress);
                    }
                }
                // Only when at least one group exists does dispatch happen. Otherwise a single
                // "Invalid recipients" row is logged for the item.
                if (toCcBccs.Count > 0)
                {
                    foreach (var toCcBcc in toCcBccs)
                    {
                        Guid logCode = Guid.NewGuid();
                        if (!string.IsNullOrWhiteSpace(toCcBcc.To))
                        {
                            item.To = toCcBcc.To;
                        }
                        else
                        {
                            item.To = string.Empty;
                        }
                        if (!string.IsNullOrWhiteSpace(toCcBcc.CC))
                        {
                            item.CC = toCcBcc.CC;
                        }
                        else
                        {
                            item.CC = string.Empty;
                        }
                        if (!string.IsNullOrWhiteSpace(toCcBcc.BCC))
                        {
                            item.BCC = toCcBcc.BCC;
                        }
                        else
                        {
                            item.BCC = string.Empty;
                        }

                        // The unsubscribe value is built per group exactly as in Send, from this
                        // group's logCode.
                        var encryptedValue = HttpUtility.UrlEncode(HttpUtility.UrlEncode(HttpUtility.UrlEncode(ClsEncryption.EncryptString(logCode.ToString(), item.EncryptionKey))));
                        var replacements = new Dictionary<string, string>
                        {
                            { "{{User_Unsubscribe_Link}}", encryptedValue },
                            // Add more placeholders and their corresponding values as needed
                        };
                        string pattern = "(?<placeholder>" + string.Join("|", replacements.Keys) + ")";
                        Guid campaignLogCode = Guid.Empty;
                        item.Body = Regex.Replace(OriginalBody, pattern, m =>
                        {
                            return replacements[m.Groups["placeholder"].Value];
                        }, RegexOptions.ExplicitCapture);
                        // Unlike Send, the notice is sent before logging, and Response carries no
                        // list of unresolved keys.
                        if (!string.IsNullOrWhiteSpace(item.Body) && item.Body.Contains("{{") && item.Body.Contains("}}"))
                        {
                            if (bodyCheck)
                            {
                                item.Response = "Invalid Mail Body";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    try
                                    {
                                        if (Guid.TryParse(item.Extras, out campaignLogCode))
                                        {
                                            eventProcessing.UpdateFailFlag(campaignLogCode, item.Response);
                                        }
                                    }
                                    catch { }
                                    // Support addresses replace the recipients, so both the notice
                                    // and the campaign log row use them.
                                    item.To = item.SupportEmailID;
                                    item.CC = item.SupportManager;
                                    item.BCC = item.ResponsibleDeveloper;
                                    SendExceptionMail(item, new Exception("Key not replaced"), aPIDetail.ServiceProvider);
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                        }
                        // Because every outcome here goes to CampaignAddInLogs, empty recipient
                        // groups still leave a campaign row.
                        if (string.IsNullOrEmpty(item.To) && string.IsNullOrEmpty(item.CC) && string.IsNullOrEmpty(item.BCC))
                        {
                            item.Response = "Invalid recipients";
                            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                            {
                                eventProcessing.CampaignAddInLogs(item, logCode);
                                continue;
                            }
                        }
                        if (string.Equals(aPIDetail.ServiceProvider, "MailGun", StringComparison.OrdinalIgnoreCase))
                        {
                            // Every provider call in this loop passes true, so each sender writes
                            // through CampaignAddInLogs.
                            SendFromMailgun(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "MicrosoftOffice365", StringComparison.OrdinalIgnoreCase))
                        {
                            SendFromAzure(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "SendGrid", StringComparison.OrdinalIgnoreCase))
                        {
                            SendFromSendGrid(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "OTPZone", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromOTPZone(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "SMTP", StringComparison.OrdinalIgnoreCase))
                        {
                            SendFromSMTP(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Violet Alvano Private Limited", StringComparison.OrdinalIgnoreCase))
                        {
                            // Campaigns have no announcement branch: this provider string always
                            // creates an in-app notification, whatever the API detail's Mode.
                            SendInAppNotification(item, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "DoveSoft", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                // mode is passed along with the campaign flag last, matching this
                                // sender's parameter order.
                                SendFromDoveSoft(item, aPIDetail, logCode, mode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "GupShup", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromGupShup(item, aPIDetail, logCode, mode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "BRITEDOR", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromBRITEDOR(item, aPIDetail, logCode, mode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "OneSignal", StringComparison.OrdinalIgnoreCase))
                        {
                            SendFromOneSignal(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Pepipost", StringComparison.OrdinalIgnoreCase))
                        {
                            SendFromPepipost(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "RouteMobile", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromRouteMobile(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "NetCore", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromNetCore(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "AclMobile", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromAclMobile(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Wizhcomm", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string phoneNumber in item.To.Split(','))
                            {
                                item.To = phoneNumber;
                                SendFromWizhcomm(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Twilio", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string mobileNumber in item.To.Split(','))
                            {
                                item.To = mobileNumber;
                                SendFromTwilio(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "CMWorkplace", StringComparison.OrdinalIgnoreCase))
                        {
                            SendFromCMWorkplace(item, aPIDetail, logCode, true);
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Firebase", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string deviceID in item.To.Split(','))
                            {
                                item.To = deviceID.Replace("$VIOLET$", ":");
                                SendFromFirebase(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "NetCoreEmail", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string email in item.To.Split(','))
                            {
                                item.To = email;
                                SendFromNetCoreMail(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "MuleSoft", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string mobileNumber in item.To.Split(','))
                            {
                                item.To = mobileNumber;
                                // For the senders that take (isCampaign, mode), the flag comes
                                // before mode.
                                SendFromMuleSoft(item, aPIDetail, logCode, true, mode);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "MicrosoftTeamsChat", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string TeamMemberUser in item.To.Split(','))
                            {
                                item.To = TeamMemberUser;
                                SendMicrosoftTeamsChat(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Interakt", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string MobileNumber in item.To.Split(','))
                            {
                                item.To = MobileNumber;
                                SendFromInterakt(item, aPIDetail, logCode, true, mode);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Kapture", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string employee_code in item.To.Split(','))
                            {
                                item.To = employee_code;
                                SendFromKapture(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "Chat360", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string MobileNumber in item.To.Split(','))
                            {
                                // Same "91" prefix rule as in Send: 10 characters or fewer get the
                                // prefix.
                                if (MobileNumber.Length <= 10)
                                {
                                    item.To = "91" + MobileNumber;

                                }
                                else
                                {
                                    item.To = MobileNumber;
                                }
                                SendFromChat360(item, aPIDetail, logCode, true, mode);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "MayTapi", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string MobileNumber in item.To.Split(','))
                            {
                                item.To = MobileNumber;
                                SendFromMayTapi(item, aPIDetail, logCode, true, mode);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "waultimate", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string MobileNumber in item.To.Split(','))
                            {
                                item.To = MobileNumber;
                                // The campaign path blocks for the same random pause before each
                                // number.
                                Task.Delay(_delayOptions[_random.Next(0, _delayOptions.Length)]).GetAwaiter().GetResult();
                                SendFromWaultiMate(item, aPIDetail, logCode, true, mode);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "ElvonexSMS", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string MobileNumber in item.To.Split(','))
                            {
                                item.To = MobileNumber;
                                SendFromElvonexSMS(item, aPIDetail, logCode, true);
                            }
                        }
                        else if (string.Equals(aPIDetail.ServiceProvider, "ElvonexMFSMS", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(item.To))
                            {
                                item.Response = "Invalid recipients";
                                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                {
                                    eventProcessing.CampaignAddInLogs(item, logCode);
                                    continue;
                                }
                            }
                            foreach (string MobileNumber in item.To.Split(','))
                            {
                                item.To = MobileNumber;
                                SendFromElvonexMFSMS(item, aPIDetail, logCode, true);
                            }
                        }
                    }
                }
                else
                {
                    // No group exists, so there is no group logCode; a new Guid keys this row. The
                    // item still holds the raw encoded To, CC and BCC, because nothing overwrote
                    // them.
                    item.Response = "Invalid recipients";
                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                    {
                        // This row's Guid is not encrypted into any unsubscribe link, since no
                        // body was built for the item.
                        eventProcessing.CampaignAddInLogs(item, Guid.NewGuid());
                    }
                }
            }
        }

        /// <summary>
        /// Sends only when the API detail marks its extra column as used and Extras is not blank.
        /// Otherwise the method returns without sending or logging. The SMTP settings come from
        /// aPIDetail.SMTPDetails.
        /// </summary>
        public void SendFromSMTP(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            if (aPIDetail.IsExtraColumnUsed && !string.IsNullOrWhiteSpace(aPIDetail.Extras))
            {
                Emails.SMTP sMTP = new Emails.SMTP(aPIDetail.SMTPDetails, configuration);
                // The SMTP sender returns its response text directly, so nothing is serialized
                // here.
                item.Response = sMTP.Send(item);
                using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
                {
                    if (!IsCampaign)
                    {
                        eventProcessing.AddInLogs(item, logCode);
                    }
                    else
                    {
                        eventProcessing.CampaignAddInLogs(item, logCode);
                    }
                }

            }
        }

        /// <summary>
        /// Maps APIKey and SecretKey onto the gateway's credential fields, and uses item.From as
        /// the signature. Like most provider methods below, it stores the serialized reply, or on
        /// failure the exception message followed by a support notice, and logs in both cases.
        /// </summary>
        public void SendFromOTPZone(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            SMS.OTPZone oTPZone = new SMS.OTPZone(new Models.SMS.OTPZone.APIDetails()
            {
                api = aPIDetail.API,
                aid = aPIDetail.APIKey,
                pin = aPIDetail.SecretKey
            });
            Models.SMS.OTPZone.RequestParameters requestParameters = new Models.SMS.OTPZone.RequestParameters();
            requestParameters.mnumber = item.To;
            requestParameters.message = item.Body;
            requestParameters.signature = item.From;
            try
            {
                item.Response = JsonConvert.SerializeObject(oTPZone.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "OTP Zone");
            }
            // IsCampaign decides the log table: AddInLogs for queue sends, CampaignAddInLogs for
            // campaign sends. The same logCode is used either way.
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Builds an SMS request that can also go out as WhatsApp. Entity and template ids are set
        /// only when the item has them, so blank ones keep the request's defaults.
        /// </summary>
        public void SendFromDoveSoft(QueueItem item, APIDetail aPIDetail, Guid logCode, string mode, bool IsCampaign = false)
        {
            SMS.DoveSoft doveSoft = new SMS.DoveSoft(new Models.SMS.DoveSoft.APIDetails()
            {
                api = aPIDetail.API,
                user = aPIDetail.APIKey,
                key = aPIDetail.SecretKey
            });
            Models.SMS.DoveSoft.RequestParameters requestParameters = new Models.SMS.DoveSoft.RequestParameters();
            requestParameters.mnumber = item.To;
            requestParameters.message = item.Body;
            requestParameters.senderId = item.From;
            requestParameters.unicode = item.Unicode;
            if (!string.IsNullOrWhiteSpace(item.EntityID))
            {
                requestParameters.entityID = item.EntityID;
            }
            if (!string.IsNullOrWhiteSpace(item.DLT_Template_ID))
            {
                requestParameters.dltTemplateID = item.DLT_Template_ID;
            }
            // Usage is decided in this order: mode WhatsApp, then international allowed, then a
            // Promotional MessageType, else Transactional. For example, mode "SMS" with
            // international allowed and MessageType "Promotional" gives International.
            if (mode.Equals("WhatsApp", StringComparison.InvariantCultureIgnoreCase))
            {
                requestParameters.accusage = Accusage.Whatsapp;
            }
            else if (item.IsInternationalSMSAllowed)
            {
                requestParameters.accusage = Accusage.International;
            }
            else if (string.Equals(item.MessageType, "Promotional", StringComparison.InvariantCultureIgnoreCase))
            {
                requestParameters.accusage = Accusage.Promotional;
            }
            else
            {
                requestParameters.accusage = Accusage.Transactional;
            }
            try
            {
                item.Response = JsonConvert.SerializeObject(doveSoft.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Dove Soft");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Only the number and the body are put in the request, so item.From plays no part in this
        /// send.
        /// </summary>
        public void SendFromGupShup(QueueItem item, APIDetail aPIDetail, Guid logCode, string mode, bool IsCampaign = false)
        {
            SMS.GupShup gupShup = new SMS.GupShup(new Models.SMS.GupShup.APIDetails()
            {
                api = aPIDetail.API,
                userid = aPIDetail.APIKey,
                password = aPIDetail.SecretKey
            });
            Models.SMS.GupShup.RequestParameters requestParameters = new Models.SMS.GupShup.RequestParameters();
            requestParameters.send_to = item.To;
            requestParameters.msg = item.Body;
            try
            {
                item.Response = JsonConvert.SerializeObject(gupShup.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "GupShup");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends a push notification. item.From is used as the app_id in the request, while APIKey
        /// and SecretKey configure the client.
        /// </summary>
        public void SendFromOneSignal(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            Violet.Communication.PushNotifications.OneSignal oneSignal = new Violet.Communication.PushNotifications.OneSignal(new Models.PushNotifications.OneSignal.APIDetails()
            {
                api = aPIDetail.API,
                appID = aPIDetail.APIKey,
                apiKey = aPIDetail.SecretKey
            });
            Models.PushNotifications.OneSignal.RequestParameters requestParameters = new Models.PushNotifications.OneSignal.RequestParameters();
            requestParameters.app_id = item.From;
            requestParameters.contents = new Dictionary<string, string>();
            // Content and heading are both supplied under the "en" language key only.
            requestParameters.contents.Add("en", item.Body);
            requestParameters.headings = new Dictionary<string, string>();
            requestParameters.headings.Add("en", item.Subject);
            requestParameters.url = item.PN_DeepLink;
            // These data keys are always sent, each with an empty value.
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("freezScreen", "");
            data.Add("ForceLogout", "");
            data.Add("CourseData", "");
            data.Add("ScormData", "");
            data.Add("LibraryData", "");
            data.Add("LPData", "");
            data.Add("OfflineLoggedData", "");
            requestParameters.data = data;
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(item.Attachment))
            {
                foreach (string attachmentvalue in item.Attachment.Split(','))
                {
                    // Each attachment URL is stored under a new Guid key, so repeated URLs do not
                    // collide. Only the entry that First() returns is used.
                    dictionary.Add(Guid.NewGuid().ToString(), attachmentvalue);
                }
                if (dictionary.Count > 0)
                {
                    // One attachment URL fills the iOS attachment and all three big-picture
                    // fields, so every platform gets the same image.
                    requestParameters.ios_attachments = dictionary.First().Value;
                    requestParameters.big_picture = dictionary.First().Value;
                    requestParameters.chrome_big_picture = dictionary.First().Value;
                    requestParameters.adm_big_picture = dictionary.First().Value;
                }
            }
            try
            {
                // A blank To makes no request. The response is set to "Invalid player id" and the
                // row is still logged.
                if (!string.IsNullOrWhiteSpace(item.To))
                {
                    item.Response = JsonConvert.SerializeObject(oneSignal.SendToSubscribers(requestParameters, item.To));
                }
                else
                {
                    item.Response = "Invalid player id";
                }
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "One Signal");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends email through Mailgun with the sending domain taken from SecretKey. On failure it
        /// sends its own support notice through the same client, instead of calling
        /// SendExceptionMail, and stores the whole serialized exception.
        /// </summary>
        public void SendFromMailgun(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            Emails.Mailgun mailgun = new Emails.Mailgun(new Models.Emails.Mailgun.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey,
                domain = aPIDetail.SecretKey,
                IsCalendarInviteasEmailAttachment = item.IsCalendarInviteasEmailAttachment
            }, configuration);
            Models.Emails.Mailgun.RequestParameters requestParameters = new Models.Emails.Mailgun.RequestParameters();
            requestParameters.from = item.From;
            // To is always split on commas. CC and BCC are set only when non-empty, which leaves
            // them unset otherwise.
            requestParameters.to = item.To.Split(',');
            if (!string.IsNullOrEmpty(item.CC))
            {
                requestParameters.cc = item.CC.Split(',');
            }
            if (!string.IsNullOrEmpty(item.BCC))
            {
                requestParameters.bcc = item.BCC.Split(',');
            }
            requestParameters.subject = item.Subject;
            requestParameters.html = item.Body;
            // Tags: the item's own comma list plus three fixed prefixes. For example, Tags "a,b",
            // domain "example.com", event "E" and template "T" give a, b, Domain:example.com,
            // Event:E, Template:T.
            List<string> tags = new List<string>();
            if (!string.IsNullOrWhiteSpace(item.Tags))
            {
                tags = item.Tags.Split(',').ToList();
            }
            tags.Add("Domain:" + item.DomainName);
            tags.Add("Event:" + item.EventIdentifier);
            tags.Add("Template:" + item.TemplateIdentifier);
            requestParameters.o_tag = tags.ToArray();
            if (!string.IsNullOrEmpty(item.Attachment))
            {
                requestParameters.attachment = item.Attachment.Split(',');
            }
            if (!string.IsNullOrEmpty(item.InlineImages))
            {
                // InlineImages holds JSON for a list of InlineImage, deserialized here.
                requestParameters.inline = JsonConvert.DeserializeObject<List<InlineImage>>(item.InlineImages);
            }
            // The text parameters and the file parts are built separately. The failure path below
            // rebuilds only the text parameters and reuses the file parts.
            List<Models.Emails.Mailgun.Request> mailgun_Requests = mailgun.CreateRequestParameters(requestParameters);
            List<Models.Emails.Mailgun.Request> mailgun_RequestFiles = mailgun.CreateRequestFiles(requestParameters);
            try
            {
                item.Response = JsonConvert.SerializeObject(mailgun.Send(mailgun_Requests, mailgun_RequestFiles));
            }

            catch (Exception ex)
            {
                Guid campaignLogCode = Guid.Empty;
                using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                {
                    try
                    {
                        if (Guid.TryParse(item.Extras, out campaignLogCode))
                        {
                            // The fail flag records the raw exception message, not the serialized
                            // exception stored in Response.
                            eventProcessing.UpdateFailFlag(campaignLogCode, ex.Message);
                        }
                    }
                    catch { }
                }
                // Each recipient list is replaced only when its support value is non-blank. A
                // blank support value leaves the original list, so the notice can reach the real
                // recipients.
                if (!string.IsNullOrWhiteSpace(item.SupportEmailID))
                {
                    requestParameters.to = item.SupportEmailID.Split(',');
                }
                if (!string.IsNullOrWhiteSpace(item.SupportManager))
                {
                    requestParameters.cc = item.SupportManager.Split(',');
                }
                if (!string.IsNullOrWhiteSpace(item.ResponsibleDeveloper))
                {
                    requestParameters.bcc = item.ResponsibleDeveloper.Split(',');
                }
                // The notice body carries the serialized exception first, then the original
                // message body.
                string Mail = "<div style='background: white;margin: 0;'><table width='600' cellspacing='0' cellpadding='0' Align='center' style='color: black;font-family:Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;background:#f5f5f5;max-width: 100%;'>Dear Support, <br> Below Email is not deliver to user. Following is the reason for the same: <br> " + JsonConvert.SerializeObject(ex) + "</p></div><br>" + item.Body;
                requestParameters.html = Mail;
                // Example subject: for domain "example.com" and subject "Welcome", it reads
                // "Communication Management | example.com | Mailgun | Welcome".
                requestParameters.subject = "Communication Management | " + item.DomainName + " | Mailgun | " + item.Subject;
                // Rebuilds the text parameters from the support recipients, notice body and
                // subject. The earlier file parts are sent again, so attachments go with the
                // notice.
                mailgun_Requests = mailgun.CreateRequestParameters(requestParameters);
                try
                {
                    // A failure while sending the notice is swallowed, and the logged response
                    // still describes the first error.
                    mailgun.Send(mailgun_Requests, mailgun_RequestFiles);
                }
                catch { }

                // Unlike the other senders, Response holds the full serialized exception rather
                // than just its message.
                item.Response = JsonConvert.SerializeObject(ex);
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Creates an in-app notification through EventProcessing_BL instead of an external
        /// provider, and stores a fixed success text or the error.
        /// </summary>
        public void SendInAppNotification(QueueItem queueItem, Guid logCode, bool IsCampaign = false)
        {
            //This is to make the serivce running despite of the exception
            try
            {
                using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
                {
                    try
                    {
                        eventProcessing.AddInAppNotification(queueItem);
                        queueItem.Response = "Notification sent successfully.";
                    }
                    catch (Exception ex)
                    {
                        // The notice runs before Extras is overwritten, so its fail-flag update
                        // still sees the item's original Extras.
                        SendExceptionMail(queueItem, ex, "In App Notification Service");
                        queueItem.Response = ex.Message;
                        // Extras is replaced with the JSON-serialized stack trace, so that text
                        // goes into the log row.
                        queueItem.Extras = JsonConvert.SerializeObject(ex.StackTrace);
                    }
                    if (!IsCampaign)
                    {
                        eventProcessing.AddInLogs(queueItem, logCode);
                    }
                    else
                    {
                        eventProcessing.CampaignAddInLogs(queueItem, logCode);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Stores an announcement through EventProcessing_BL. Errors are handled as in
        /// SendInAppNotification, but with announcement texts.
        /// </summary>
        public void SendAnnouncements(QueueItem queueItem, Guid logCode, bool IsCampaign = false)
        {
            //This is to make the serivce running despite of the exception
            try
            {
                using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
                {
                    try
                    {
                        eventProcessing.AddAnnouncements(queueItem);
                        queueItem.Response = "Announcements sent successfully.";
                    }
                    catch (Exception ex)
                    {
                        // The notice runs before Extras is overwritten with the stack trace, for
                        // the same fail-flag reason as above.
                        SendExceptionMail(queueItem, ex, "Announcements Delivery Service");
                        queueItem.Response = ex.Message;
                        queueItem.Extras = JsonConvert.SerializeObject(ex.StackTrace);
                    }
                    if (!IsCampaign)
                    {
                        eventProcessing.AddInLogs(queueItem, logCode);
                    }
                    else
                    {
                        eventProcessing.CampaignAddInLogs(queueItem, logCode);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends one Pepipost message with a single personalization. The whole To string is the
        /// recipient, and CC and BCC are split on commas.
        /// </summary>
        public void SendFromPepipost(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            Emails.Pepipost pepipost = new Emails.Pepipost(new Models.Emails.Pepipost.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey
            }, configuration);
            Models.Emails.Pepipost.RequestParameters requestParameters = new Models.Emails.Pepipost.RequestParameters();
            requestParameters.from = new Models.Emails.Pepipost.From(item.From);
            requestParameters.content = item.Body;
            requestParameters.subject = item.Subject;
            requestParameters.personalizations = new Models.Emails.Pepipost.Personalization[1];
            requestParameters.personalizations[0] = new Models.Emails.Pepipost.Personalization()
            {
                recipient = item.To,
                recipient_cc = item.CC.Split(','),
                recipient_bcc = item.BCC.Split(','),
                attributes = new Dictionary<string, string>()
            };
            List<Models.Emails.Pepipost.Request> attachmentFiles = new List<Models.Emails.Pepipost.Request>();
            // Attachment files are built only from a non-blank comma list. Otherwise an empty list
            // is sent.
            if (!string.IsNullOrWhiteSpace(item.Attachment))
            {
                attachmentFiles = pepipost.CreateRequestFiles(item.Attachment.Split(','));
            }
            try
            {
                item.Response = JsonConvert.SerializeObject(pepipost.Send(requestParameters, attachmentFiles));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Pepipost");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one SMS through a username/password gateway. type and dlr are fixed at 0 for every
        /// request.
        /// </summary>
        public void SendFromRouteMobile(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            SMS.RouteMobile routeMobile = new SMS.RouteMobile(new Models.SMS.RouteMobile.APIDetails()
            {
                api = aPIDetail.API,
                username = aPIDetail.APIKey,
                password = aPIDetail.SecretKey
            });
            Models.SMS.RouteMobile.RequestParameters requestParameters = new Models.SMS.RouteMobile.RequestParameters();
            requestParameters.type = 0;
            requestParameters.dlr = 0;
            requestParameters.destination = item.To;
            requestParameters.message = item.Body;
            requestParameters.source = item.From;
            try
            {
                item.Response = JsonConvert.SerializeObject(routeMobile.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Route Mobile");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Only the API key is passed, and the SendGrid sender reads everything else from the item
        /// itself.
        /// </summary>
        public void SendFromSendGrid(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            Emails.SendGrid sendGrid = new Emails.SendGrid(new Models.Emails.SendGrid.APIDetails()
            {
                APIKey = aPIDetail.APIKey
            }, configuration);
            try
            {
                item.Response = JsonConvert.SerializeObject(sendGrid.Send(item));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "SendGrid");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one SMS with To, Body and From mapped to the gateway's field names.
        /// </summary>
        public void SendFromNetCore(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            SMS.NetCore netCore = new SMS.NetCore(new Models.SMS.NetCore.APIDetails()
            {
                api = aPIDetail.API,
                username = aPIDetail.APIKey,
                password = aPIDetail.SecretKey
            });
            Models.SMS.NetCore.RequestParameters requestParameters = new Models.SMS.NetCore.RequestParameters();
            requestParameters.to = item.To;
            requestParameters.text = item.Body;
            requestParameters.senderid = item.From;
            try
            {
                item.Response = JsonConvert.SerializeObject(netCore.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "NetCore");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// The number is sent as a 64-bit integer, with mode as the request type and the division
        /// fields from the API detail.
        /// </summary>
        public void SendFromMuleSoft(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false, string mode = "")
        {
            SMS.MuleSoft muleSoft = new SMS.MuleSoft(new Models.SMS.MuleSoft.APIDetails()
            {
                api = aPIDetail.API,
                username = aPIDetail.APIKey,
                password = aPIDetail.SecretKey
            });
            Models.SMS.MuleSoft.RequestParameters requestParameters = new Models.SMS.MuleSoft.RequestParameters();
            // A blank To becomes "0" so the conversion below has a number to parse. A To of
            // "9876543210" is sent as 9876543210.
            if (string.IsNullOrWhiteSpace(item.To))
            {
                item.To = "0";
            }
            requestParameters.mobileNumber = Convert.ToInt64(item.To);

            requestParameters.text = item.Body;
            requestParameters.source = item.From;
            requestParameters.type = mode.ToString();
            requestParameters.division = aPIDetail.division;
            requestParameters.subDivisionId = aPIDetail.subDivisionId;
            try
            {
                item.Response = JsonConvert.SerializeObject(muleSoft.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "MuleSoft");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Registers the user with the WhatsApp provider, then triggers a template event. The event
        /// is sent only when registration succeeds.
        /// </summary>
        public void SendFromInterakt(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false, string mode = "")
        {
            WhatsApp.Interakt interakt = new WhatsApp.Interakt(new Models.WhatsApp.Interakt.APIDetails()
            {
                api = aPIDetail.API,
                appID = aPIDetail.APIKey,
                apiKey = aPIDetail.SecretKey
            });
            Models.WhatsApp.Interakt.RequestParameters requestParameters = new Models.WhatsApp.Interakt.RequestParameters();
            Models.WhatsApp.Interakt.UsertrackRequestParameters usertrackRequestParameters = new Models.WhatsApp.Interakt.UsertrackRequestParameters();
            // Null or blank To becomes empty, so the length check below works and produces just
            // "91".
            if (string.IsNullOrWhiteSpace(item.To))
            {
                item.To = "";
            }

            Models.WhatsApp.Interakt.traits traits;
            try
            {
                // Same prefix rule as the branch in Send: 10 characters or fewer get "91".
                if (item.To.Length <= 10)
                {
                    item.To = "91" + item.To;
                }
                requestParameters.fullPhoneNumber = item.To;
                requestParameters.userId = Convert.ToString(item.Ref_User_ID);
                // The event name is the item's template identifier, so the provider chooses the
                // template from it.
                requestParameters.@event = item.TemplateIdentifier;

                usertrackRequestParameters.fullPhoneNumber = item.To;
                usertrackRequestParameters.userId = Convert.ToString(item.Ref_User_ID);


                using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
                {
                    // The user's traits are read through a short-lived EventProcessing_BL, and
                    // EntityID is then stored in the Mailbox trait.
                    traits = eventProcessing.GetUserdetails(item.Ref_Domain_ID, item.Ref_User_ID);
                }
                traits.Mailbox = item.EntityID;

                usertrackRequestParameters.traits = traits;
                Models.WhatsApp.Interakt.SendResponse addUserresponse = interakt.AddUser(usertrackRequestParameters);
                // When registration fails, its response is logged and no event is sent. When it
                // succeeds, the event response replaces the registration response.
                if (addUserresponse.result)
                {
                    addUserresponse = interakt.Send(requestParameters);
                    item.Response = JsonConvert.SerializeObject(addUserresponse);
                }
                else
                {
                    item.Response = JsonConvert.SerializeObject(addUserresponse);
                }
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Interakt");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one SMS. APIKey and SecretKey become the user id and password, and From is the
        /// sender.
        /// </summary>
        public void SendFromAclMobile(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            var aclmobile = new SMS.AclMobile(new Models.SMS.AclMobile.APIDetails()
            {
                api = aPIDetail.API,
                userId = aPIDetail.APIKey,
                pass = aPIDetail.SecretKey
            });
            Models.SMS.AclMobile.RequestParameters requestParameters = new Models.SMS.AclMobile.RequestParameters();
            requestParameters.to = item.To;
            requestParameters.text = item.Body;
            requestParameters.from = item.From;
            try
            {
                item.Response = JsonConvert.SerializeObject(aclmobile.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Acl Mobile");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one SMS with only the number and the body. item.From is not part of this request.
        /// </summary>
        public void SendFromWizhcomm(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            SMS.Wizhcomm wizhcomm = new SMS.Wizhcomm(new Models.SMS.Wizhcomm.APIDetails()
            {
                api = aPIDetail.API,
                username = aPIDetail.APIKey,
                password = aPIDetail.SecretKey
            });
            Models.SMS.Wizhcomm.RequestParameters requestParameters = new Models.SMS.Wizhcomm.RequestParameters();
            requestParameters.to = item.To;
            requestParameters.message = item.Body;
            try
            {
                item.Response = JsonConvert.SerializeObject(wizhcomm.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "WizhComm");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends through Twilio with the account SID from APIKey and the auth token from SecretKey.
        /// </summary>
        public void SendFromTwilio(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            WhatsApp.Twilio twilio = new WhatsApp.Twilio(new Models.WhatsApp.Twilio.APIDetails()
            {
                accountSid = aPIDetail.APIKey,
                authToken = aPIDetail.SecretKey
            });
            Models.WhatsApp.Twilio.RequestParameters requestParameters = new Models.WhatsApp.Twilio.RequestParameters();
            // Only a number that starts with "+" is sent. Any other number is logged with no
            // request, and Response keeps whatever value it had before.
            if (!string.IsNullOrEmpty(item.To) && item.To.IndexOf("+") == 0)
            {
                requestParameters.to = item.To;
                requestParameters.body = item.Body;
                requestParameters.from = item.From;
                try
                {
                    item.Response = JsonConvert.SerializeObject(twilio.Send(requestParameters));
                }
                catch (Exception ex)
                {
                    item.Response = ex.Message;
                    SendExceptionMail(item, ex, "Twilio");
                }
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// The workplace client takes the whole item and returns text, which is stored without
        /// serialization.
        /// </summary>
        public void SendFromCMWorkplace(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            CMWorkplace.CMWorkplace cMWorkplace = new CMWorkplace.CMWorkplace(new Models.CMWorkplace.APIDetails()
            {
                api = aPIDetail.API,
                appID = aPIDetail.APIKey,
                SecrectKey = aPIDetail.SecretKey
            }, configuration);
            try
            {
                item.Response = cMWorkplace.Send(item);
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "CM Workplace");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Builds a Firebase message for one device token. Everything, including the client
        /// constructor, runs inside try, so any failure becomes Response text and a notice.
        /// </summary>
        public void SendFromFirebase(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            try
            {
                PushNotifications.Firebase firebase = new PushNotifications.Firebase(new Models.PushNotifications.Firebase.APIDetails()
                {
                    api = aPIDetail.API,
                    apiKey = aPIDetail.APIKey,
                    TenantID = aPIDetail.TenantID
                });
                string imageUrl = string.Empty;
                string moduleUrl = string.Empty;
                // An attachment containing "?url" is taken as the module link, and any other as
                // the image. The last of each kind wins: "a.png,page?url=x" gives image "a.png"
                // and module "page?url=x".
                if (!string.IsNullOrEmpty(item.Attachment))
                {
                    // if attachment has value mapped ?url
                    foreach (string attachmentvalue in item.Attachment.Split(','))
                    {
                        if (attachmentvalue.Contains("?url"))
                        {
                            moduleUrl = attachmentvalue;
                        }
                        else
                        {
                            imageUrl = attachmentvalue;
                        }
                    }
                }
                RequestParametersV2 requestParameters = new RequestParametersV2();
                NotificationV2 notification = new NotificationV2()
                {
                    body = item.Body,
                    title = item.Subject,
                    image = imageUrl
                };

                // The same title, body and image also go in the data block, alongside the module
                // link, so the app can read them from the data payload.
                Data1 data = new Data1()
                {
                    mBody = item.Body,
                    mTitle = item.Subject,
                    mImage = imageUrl,
                    moduleURL = moduleUrl,
                };

                // Android priority is HIGH and web push urgency is high for every message.
                Android android = new Android()
                {
                    priority = "HIGH"
                };

                webpush webpush = new webpush()
                {
                    headers = new Headers2()
                    {
                        Urgency = "high"
                    },
                    notification = new notification3()
                    {
                        icon = imageUrl,
                        image = imageUrl,
                    },
                    fcm_options = new fcm_options1()
                    {
                        link = "https://" + item.DomainName
                    }
                };
                fcm_options fcm_Options = new fcm_options()
                {
                    image = imageUrl
                };

                Apns apns = new Apns()
                {
                    fcm_options = fcm_Options
                };
                // The token is the single device id prepared by the caller. Notification, platform
                // and data sections are all attached to one message.
                requestParameters.message = new Message()
                {
                    token = item.To,
                    notification = notification,
                    android = android,
                    webpush = webpush,
                    apns = apns,
                    data = data,
                };

                item.Response = JsonConvert.SerializeObject(firebase.SendV2(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Firebase");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one SMS with the number, body and sender id. mode is accepted but not put into the
        /// request.
        /// </summary>
        public void SendFromBRITEDOR(QueueItem item, APIDetail aPIDetail, Guid logCode, string mode, bool IsCampaign = false)
        {
            SMS.BRITEDOR briteDor = new SMS.BRITEDOR(new Models.SMS.BRITEDOR.APIDetails()
            {
                api = aPIDetail.API,
                user = aPIDetail.APIKey,
                key = aPIDetail.SecretKey
            });
            Models.SMS.BRITEDOR.RequestParameters requestParameters = new Models.SMS.BRITEDOR.RequestParameters();
            requestParameters.mnumber = item.To;
            requestParameters.message = item.Body;
            requestParameters.senderId = item.From;
            try
            {
                item.Response = JsonConvert.SerializeObject(briteDor.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "BRITEDOR");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Reports a failed item to its support contacts by a direct Mailgun POST built from the
        /// class's configured key, domain and sender.
        /// </summary>
        public void SendExceptionMail(QueueItem queueItem, Exception exception, string ServiceProvider)
        {
            // Sets the process-wide protocol to TLS 1.2 only, which replaces the constructor's
            // 1.2-or-1.3 setting for every later call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Guid campaignLogCode = Guid.Empty;
            using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                try
                {
                    // When Extras holds a Guid, the campaign row's fail flag receives the
                    // exception message. Errors here are swallowed so the notice still goes out.
                    if (Guid.TryParse(queueItem.Extras, out campaignLogCode))
                    {
                        eventProcessing.UpdateFailFlag(campaignLogCode, exception.Message);
                    }
                }
                catch { }
            }
            // The notice holds the item's body and the serialized exception.
            string Mail = "<div style='background: white;margin: 0;'><table width='600' cellspacing='0' cellpadding='0' Align='center' style='color: black;font-family:Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;background:#f5f5f5;max-width: 100%;'>Dear Support, <br> Below Communication is not deliver to user. Following is the reason for the same: <br> " + queueItem.Body + " <br> " + JsonConvert.SerializeObject(exception) + "</p></div><br>";
            RestClient restClient = new RestClient();
            restClient.BaseUrl = new Uri(mailgunAPI);
            restClient.Authenticator = new HttpBasicAuthenticator("api", mailgunKey);
            RestRequest restRequest = new RestRequest();
            // The domain fills the {domain} segment of the resource, so the POST goes to
            // <base>/<domain>/messages. Basic auth uses user "api" with the configured key.
            restRequest.AddParameter("domain", mailgunDomain, ParameterType.UrlSegment);
            restRequest.Resource = "{domain}/messages";
            restRequest.AddParameter("from", fromEmail);
            // Each recipient field is added only when the item's support value is non-blank.
            if (!string.IsNullOrWhiteSpace(queueItem.SupportEmailID))
            {
                restRequest.AddParameter("to", queueItem.SupportEmailID);
            }
            if (!string.IsNullOrWhiteSpace(queueItem.SupportManager))
            {
                restRequest.AddParameter("cc", queueItem.SupportManager);
            }
            if (!string.IsNullOrWhiteSpace(queueItem.ResponsibleDeveloper))
            {
                restRequest.AddParameter("bcc", queueItem.ResponsibleDeveloper);
            }
            // The subject carries the domain, provider label and exception message, for example
            // "Communication Management | example.com|SendGrid| Exception occurred | timeout".
            restRequest.AddParameter("subject", "Communication Management | " + queueItem.DomainName + "|" + ServiceProvider + "| Exception occurred | " + exception.Message);
            restRequest.AddParameter("html", Mail);
            restRequest.Method = Method.POST;
            // The RestSharp response is not inspected, so a rejected notice leaves no trace here.
            restClient.Execute(restRequest);
        }

        /// <summary>
        /// Sends through Microsoft 365 mail using tenant and app credentials, passing To, CC and
        /// BCC as strings.
        /// </summary>
        public void SendFromAzure(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            Emails.AzureMail mail = new Emails.AzureMail(new Models.Emails.Azure.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey,
                secretKey = aPIDetail.SecretKey,
                tenantID = aPIDetail.TenantID
            }, configuration);
            Models.Emails.Azure.RequestParameters requestParameters = new Models.Emails.Azure.RequestParameters();
            requestParameters.From = item.From;
            requestParameters.ToRecipient = item.To;
            requestParameters.CcRecipients = item.CC;
            requestParameters.BccRecipients = item.BCC;
            requestParameters.Body = item.Body;
            requestParameters.Subject = item.Subject;
            List<Models.Emails.Azure.Request> attachmentFiles = new List<Models.Emails.Azure.Request>();
            if (!string.IsNullOrWhiteSpace(item.Attachment))
            {
                attachmentFiles = mail.CreateRequestFiles(item.Attachment.Split(','));
            }
            try
            {
                // .Result blocks until the async send finishes. A failure there arrives as an
                // AggregateException, so Response holds the aggregate's message.
                item.Response = JsonConvert.SerializeObject(mail.Send(requestParameters, attachmentFiles).Result);
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Azure");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends email through a second API. To is split on commas into a single personalization.
        /// </summary>
        public void SendFromNetCoreMail(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            Emails.NetCoreEmail netCoreMail = new Emails.NetCoreEmail(new Models.Emails.NetCore.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey
            }, configuration);
            Models.Emails.NetCore.RequestParameters parameters = new Models.Emails.NetCore.RequestParameters();
            // The sender's display name is sent as an empty string.
            parameters.from = new Violet.Communication.Models.Emails.NetCore.@from()
            {
                email = item.From,
                name = ""
            };
            IEnumerable<Violet.Communication.Models.Emails.NetCore.to> tos = item.To.Split(",")
            .Select(toEmail => new Violet.Communication.Models.Emails.NetCore.to()
            {
                email = toEmail,
                name = ""
            });
            parameters.personalizations = new List<Violet.Communication.Models.Emails.NetCore.personalizations>()
            {
                new Violet.Communication.Models.Emails.NetCore.personalizations()
                {
                    to=tos.ToList()
                }
            };
            parameters.subject = item.Subject;
            parameters.content = new List<Violet.Communication.Models.Emails.NetCore.content>()
            {
                new Violet.Communication.Models.Emails.NetCore.content()
                {
                    type="html",
                    value=item.Body
                }
            };
            // Both the structured fields above and these flat ones are filled. Which of them reach
            // the wire is decided by SendEmail.
            parameters.to = item.To;
            parameters.html_content = item.Body;
            parameters.from_email = item.From;
            parameters.cc = item.CC;
            parameters.bcc = item.BCC;
            parameters.attachments = item.Attachment;
            try
            {
                item.Response = JsonConvert.SerializeObject(netCoreMail.SendEmail(parameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "NetCore");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one Microsoft Teams chat message to a single member, with subject and body from
        /// the item.
        /// </summary>
        public void SendMicrosoftTeamsChat(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            ChatMode.MicrosoftTeamsChat microsoftTeamsChat = new ChatMode.MicrosoftTeamsChat(new Models.ChatMode.MicrosoftTeamsChat.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey,
                secretKey = aPIDetail.SecretKey,
                tenantID = aPIDetail.TenantID,
                Password=aPIDetail.Password
            }, configuration);
            Models.ChatMode.MicrosoftTeamsChat.RequestParameters requestParameters = new Models.ChatMode.MicrosoftTeamsChat.RequestParameters();
            requestParameters.From = item.From;
            requestParameters.Subject = item.Subject;
            requestParameters.ToRecipient = item.To;
            requestParameters.Body = item.Body;
            try
            {
                // .Result blocks, and any failure arrives wrapped in an AggregateException.
                item.Response = JsonConvert.SerializeObject(microsoftTeamsChat.Send(requestParameters).Result);
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "MicrosoftTeamsChat");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends a push to one employee code. The deep link becomes the document URL and
        /// item.Extras becomes the type.
        /// </summary>
        public void SendFromKapture(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            PushNotifications.Kapture kapture = new PushNotifications.Kapture(new Models.PushNotifications.Kapture.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey,
                secretKey = aPIDetail.SecretKey,

            });
            Models.PushNotifications.Kapture.RequestParameters requestParameters = new Models.PushNotifications.Kapture.RequestParameters()
            {
                employee_code = item.To,
                header = item.Subject,
                description = item.Body,
                document_url = item.PN_DeepLink,
                type = item.Extras,
                sender = item.From
            };
            try
            {
                item.Response = JsonConvert.SerializeObject(kapture.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Kapture");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one WhatsApp template push. item.Body must be JSON for the template data, and it
        /// is parsed while the request is built.
        /// </summary>
        public void SendFromChat360(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false, string mode = "")
        {
            WhatsApp.Chat360 chat360 = new WhatsApp.Chat360(new Models.WhatsApp.Chat360.APIDetails()
            {
                api = aPIDetail.API,
                apiKey = aPIDetail.APIKey
            });

            Models.WhatsApp.Chat360.RequestParameters requestParameters = new Models.WhatsApp.Chat360.RequestParameters()
            {
                task_name = "whatsapp_push_notification",
                extra = item.Extras,
                task_body = new List<Violet.Communication.Models.WhatsApp.Chat360.TaskBody>()
                {
                    new Violet.Communication.Models.WhatsApp.Chat360.TaskBody()
                    {
                        client_number = item.From.ToString(),
                        receiver_number = item.To,
                        template_data = JsonConvert.DeserializeObject<Violet.Communication.Models.WhatsApp.Chat360.TemplateData>(item.Body)
                    }
                }
            };
            try
            {
                item.Response = JsonConvert.SerializeObject(chat360.Send(requestParameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "Chat360");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends a WhatsApp message whose JSON body is the item's Body, with the recipient number
        /// and an optional media value added.
        /// </summary>
        public void SendFromMayTapi(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false, string mode = "")
        {
            WhatsApp.MayTapi mayTapi = new WhatsApp.MayTapi(new Models.WhatsApp.MayTapi.APIDetails()
            {
                api = aPIDetail.API,
                product_id = aPIDetail.APIKey,
                phone_id = item.From,
                Token = aPIDetail.SecretKey
            });

            // The body is deserialized to a loose object, so whatever fields it holds are kept and
            // sent back.
            var request = JsonConvert.DeserializeObject<object>(item.Body);  // if already proper

            // Only a 10-character number gets "91" in front. Shorter numbers are sent unchanged.
            if (item.To.Length == 10)
            {
                item.To = "91" + item.To;
            }

            (request as dynamic).to_number = item.To; // dynamically set
                                                      // File handling
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // The attachment value that First() returns replaces the message field. The rest of
            // the comma list is not sent.
            if (!string.IsNullOrEmpty(item.Attachment))
            {
                foreach (string attachmentvalue in item.Attachment.Split(','))
                {
                    dictionary.Add(Guid.NewGuid().ToString(), attachmentvalue);
                }
                if (dictionary.Count > 0)
                {
                    (request as dynamic).message = dictionary.First().Value; // Set media URL or path separately as needed
                }
            }
            // The object is serialized again, indented, and the sender receives a JSON string
            // rather than a typed request.
            string jsonBody = JsonConvert.SerializeObject(request, Formatting.Indented);
            try
            {
                item.Response = JsonConvert.SerializeObject(mayTapi.Send(jsonBody));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "MayTapi");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends a WhatsApp message through an instance-based API. The instance id is item.From,
        /// and the body is parsed into the typed request.
        /// </summary>
        public void SendFromWaultiMate(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false, string mode = "")
        {
            WhatsApp.waultimate waultimate = new WhatsApp.waultimate(new Models.WhatsApp.waultimate.APIDetails()
            {
                api = aPIDetail.API,
                accessToken = aPIDetail.APIKey,
                instanceId = item.From
            });

            var request = JsonConvert.DeserializeObject<Models.WhatsApp.waultimate.RequestParameters>(item.Body);  // if already proper

            // Only an exactly 10-character number gets "91" in front.
            if (item.To.Length == 10)
            {
                item.To = "91" + item.To;
            }

            request.number = item.To; // dynamically set
                                      // File handling
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(item.Attachment))
            {
                foreach (string attachmentvalue in item.Attachment.Split(','))
                {
                    dictionary.Add(Guid.NewGuid().ToString(), attachmentvalue);
                }
                // The attachment value that First() returns becomes media_url.
                if (dictionary.Count > 0)
                {
                    request.media_url = dictionary.First().Value; // Set media URL or path separately as needed
                }
            }
            try
            {

                item.Response = JsonConvert.SerializeObject(waultimate.Send(request));

            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "waultimate");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends one SMS. The API detail's SecretKey is used as the template id header, and
        /// item.From as the client name.
        /// </summary>
        public void SendFromElvonexSMS(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            SMS.ElvonexSMS elvonexSMS = new SMS.ElvonexSMS(new Models.SMS.ElvonexSMS.APIDetails()
            {
                API = aPIDetail.API,
                x_account_id = aPIDetail.APIKey,
                x_template_id = aPIDetail.SecretKey,
                x_client_name = item.From
            });
            Models.SMS.ElvonexSMS.RequestParameters parameters = new Models.SMS.ElvonexSMS.RequestParameters();
            parameters.mobile_no = item.To;
            parameters.sms_content = item.Body;
            try
            {
                item.Response = JsonConvert.SerializeObject(elvonexSMS.Send(parameters));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "ElvonexSMS");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends an OTP-style SMS. item.Body is parsed as JSON for the OTP purpose, type, template
        /// id and content.
        /// </summary>
        private void SendFromElvonexMFSMS(QueueItem item, APIDetail aPIDetail, Guid logCode, bool IsCampaign = false)
        {
            SMS.ElvonexSMS elvonexSMS = new SMS.ElvonexSMS(new Models.SMS.ElvonexSMS.APIDetails()
            {
                API = aPIDetail.API,
                x_account_id = aPIDetail.APIKey,
                x_template_id = aPIDetail.SecretKey,
                x_client_name = item.From
            });
            var message = JsonConvert.DeserializeObject<RequestParameters_InputBody>(item.Body);

            Models.SMS.ElvonexSMS.RequestParameters_MF parameters = new Models.SMS.ElvonexSMS.RequestParameters_MF();
            parameters.frmcmp = item.From;
            parameters.otpfor = message.otpfor;
            parameters.otptyp = message.otptyp;
            Models.SMS.ElvonexSMS.Data_MF data_MF = new Models.SMS.ElvonexSMS.Data_MF();
            // The TenantID of the API detail is used as the request id, and email is always sent
            // empty.
            data_MF.creqid = aPIDetail.TenantID;
            data_MF.mobile = item.To;
            data_MF.email = "";
            data_MF.templateid = message?.data?.templateid;
            data_MF.content = message?.data?.content;
            parameters.data = data_MF;
            try
            {
                // The number is passed both inside data and as a separate argument to SendMF.
                item.Response = JsonConvert.SerializeObject(elvonexSMS.SendMF(parameters, item.To));
            }
            catch (Exception ex)
            {
                item.Response = ex.Message;
                SendExceptionMail(item, ex, "ElvonexSMS");
            }
            using (EventProcessing_BL eventProcessing = new EventProcessing_BL(configuration, connectionString))
            {
                if (!IsCampaign)
                {
                    eventProcessing.AddInLogs(item, logCode);
                }
                else
                {
                    eventProcessing.CampaignAddInLogs(item, logCode);
                }
            }
        }

        /// <summary>
        /// Sends a "service started" mail to the configured to, cc and bcc, only when
        /// SendInformationalMail is exactly "Yes". Every error is swallowed.
        /// </summary>
        public void SendServiceStartMail(string serviceName)
        {
            try
            {
                if (sendInformationalMail == "Yes")
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    string Mail = "<div style='background: white;margin: 0;'>" +
                        " <table width='600'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;" +
                        "background: #f5f5f5;max-width: 100%;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td style='width: 100%;padding: 7px 10px;'>" +
                        " <table width='100'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 100%;margin: 0 auto;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td colspan='2'width='574'style='background: #7652ad;width: 100%;color: white;text-align: center;font-size: 17px;border-radius: 8px;padding: 7px 0;'>Violet Communication | " + serviceName + " | Service | Service Started</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='font-size: 15px;padding: 15px 5px;font-family: Arial;'> Hi Team, </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> Service: " + serviceName + " started</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 30px 5px 0 5px;color: #666666;font-style: italic;font-size: 12px;font-family: Arial;'> <i>Please do not reply since this is system generated email.</i> </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table>" +
                        " </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table></div> ";
                    // Builds the same Mailgun POST as SendExceptionMail, but with the class-level
                    // recipients.
                    RestClient restClient = new RestClient();
                    restClient.BaseUrl = new Uri(mailgunAPI);
                    restClient.Authenticator = new HttpBasicAuthenticator("api", mailgunKey);
                    RestRequest restRequest = new RestRequest();
                    restRequest.AddParameter("domain", mailgunDomain, ParameterType.UrlSegment);
                    restRequest.Resource = "{domain}/messages";
                    restRequest.AddParameter("from", fromEmail);
                    if (!string.IsNullOrWhiteSpace(to))
                    {
                        restRequest.AddParameter("to", to);
                    }
                    if (!string.IsNullOrWhiteSpace(cc))
                    {
                        restRequest.AddParameter("cc", cc);
                    }
                    if (!string.IsNullOrWhiteSpace(bcc))
                    {
                        restRequest.AddParameter("bcc", bcc);
                    }
                    restRequest.AddParameter("subject", "Communication Management | " + serviceName + " | Service Started");
                    restRequest.AddParameter("html", Mail);
                    restRequest.Method = Method.POST;
                    restClient.Execute(restRequest);
                }
            }
            catch { }
        }

        /// <summary>
        /// The stop mail is controlled by the SendExceptionalMail setting, not the informational
        /// one. Errors are swallowed.
        /// </summary>
        public void SendServiceStopMail(string serviceName)
        {
            try
            {
                if (sendExceptionalMail == "Yes")
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    string Mail = "<div style='background: white;margin: 0;'>" +
                        " <table width='600'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;" +
                        "background: #f5f5f5;max-width: 100%;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td style='width: 100%;padding: 7px 10px;'>" +
                        " <table width='100'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 100%;margin: 0 auto;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td colspan='2'width='574'style='background: #7652ad;width: 100%;color: white;text-align: center;font-size: 17px;border-radius: 8px;padding: 7px 0;'>Violet Communication | " + serviceName + " | Service | Service Stopped</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='font-size: 15px;padding: 15px 5px;font-family: Arial;'> Hi Team, </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> Service: " + serviceName + " stopped</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 30px 5px 0 5px;color: #666666;font-style: italic;font-size: 12px;font-family: Arial;'> <i>Please do not reply since this is system generated email.</i> </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table>" +
                        " </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table></div> ";
                    RestClient restClient = new RestClient();
                    restClient.BaseUrl = new Uri(mailgunAPI);
                    restClient.Authenticator = new HttpBasicAuthenticator("api", mailgunKey);
                    RestRequest restRequest = new RestRequest();
                    restRequest.AddParameter("domain", mailgunDomain, ParameterType.UrlSegment);
                    restRequest.Resource = "{domain}/messages";
                    restRequest.AddParameter("from", fromEmail);
                    if (!string.IsNullOrWhiteSpace(to))
                    {
                        restRequest.AddParameter("to", to);
                    }
                    if (!string.IsNullOrWhiteSpace(cc))
                    {
                        restRequest.AddParameter("cc", cc);
                    }
                    if (!string.IsNullOrWhiteSpace(bcc))
                    {
                        restRequest.AddParameter("bcc", bcc);
                    }
                    restRequest.AddParameter("subject", "Communication Management | " + serviceName + " | Service Stopped");
                    restRequest.AddParameter("html", Mail);
                    restRequest.Method = Method.POST;
                    restClient.Execute(restRequest);
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends one of three service error mails, depending on whether an exception is given and
        /// whether a log file path is attached.
        /// </summary>
        public void SendServiceExceptionMail(string serviceName, Exception ex = null, string attachment = "")
        {
            try
            {
                if (sendExceptionalMail == "Yes")
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    string Mail = string.Empty;
                    // With no exception, the text says whether logs are attached. With an
                    // exception, its message is put into the body.
                    if (ex == null)
                    {
                        if (!string.IsNullOrEmpty(attachment))
                        {
                            Mail = "<div style='background: white;margin: 0;'>" +
                        " <table width='600'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;" +
                        "background: #f5f5f5;max-width: 100%;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td style='width: 100%;padding: 7px 10px;'>" +
                        " <table width='100'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 100%;margin: 0 auto;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td colspan='2'width='574'style='background: #7652ad;width: 100%;color: white;text-align: center;font-size: 17px;border-radius: 8px;padding: 7px 0;'>Violet Communication | " + serviceName + " | Service | Exception Occurred</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='font-size: 15px;padding: 15px 5px;font-family: Arial;'> Hi Team, </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> Service name " + serviceName + " encountered some errors.</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'>Please ask respective team member to check and resolve the exception. </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> <span>Attached are the logs for the exceptions occurred.</span></td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 30px 5px 0 5px;color: #666666;font-style: italic;font-size: 12px;font-family: Arial;'> <i>Please do not reply since this is system generated email.</i> </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table>" +
                        " </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table></div> ";
                        }
                        else
                        {
                            Mail = "<div style='background: white;margin: 0;'>" +
                         " <table width='600'cellspacing='0'cellpadding='0'Align='center'" +
                         "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;" +
                         "background: #f5f5f5;max-width: 100%;'>" +
                         " <tbody>" +
                         " <tr>" +
                         " <td style='width: 100%;padding: 7px 10px;'>" +
                         " <table width='100'cellspacing='0'cellpadding='0'Align='center'" +
                         "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 100%;margin: 0 auto;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td colspan='2'width='574'style='background: #7652ad;width: 100%;color: white;text-align: center;font-size: 17px;border-radius: 8px;padding: 7px 0;'>Violet Communication | " + serviceName + " | Service | Exception Occurred</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='font-size: 15px;padding: 15px 5px;font-family: Arial;'> Hi Team, </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> Service name " + serviceName + " encountered some errors.</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'>Please ask respective team member to check and resolve the exception. </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 30px 5px 0 5px;color: #666666;font-style: italic;font-size: 12px;font-family: Arial;'> <i>Please do not reply since this is system generated email.</i> </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table>" +
                        " </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table></div> ";
                        }
                    }
                    else
                    {
                        Mail = "<div style='background: white;margin: 0;'>" +
                        " <table width='600'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 600px;margin: 0 auto;" +
                        "background: #f5f5f5;max-width: 100%;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td style='width: 100%;padding: 7px 10px;'>" +
                        " <table width='100'cellspacing='0'cellpadding='0'Align='center'" +
                        "style='color: black;font-family: Arial;box-sizing: border-box;border: 0;outline: none;line-height: normal;width: 100%;margin: 0 auto;'>" +
                        " <tbody>" +
                        " <tr>" +
                        " <td colspan='2'width='574'style='background: #7652ad;width: 100%;color: white;text-align: center;font-size: 17px;border-radius: 8px;padding: 7px 0;'>Violet Communication | " + serviceName + " | Service | Exception Occurred</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='font-size: 15px;padding: 15px 5px;font-family: Arial;'> Hi Team, </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> Service name " + serviceName + " encountered en error.</td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'>Please ask respective team member to check and resolve the exception. </td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 0 5px 15px 5px;font-size: 13px;font-family: Arial;'> <span>Below is the exception message.</span> <p>" +
                       ex.Message +
                        "</p></td>" +
                        "</tr>" +
                        "<tr>" +
                        " <td colspan='2'style='padding: 30px 5px 0 5px;color: #666666;font-style: italic;font-size: 12px;font-family: Arial;'> <i>Please do not reply since this is system generated email.</i> </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table>" +
                        " </td>" +
                        "</tr>" +
                        "</tbody>" +
                        " </table></div> ";
                    }
                    RestClient restClient = new RestClient();
                    restClient.BaseUrl = new Uri(mailgunAPI);
                    restClient.Authenticator = new HttpBasicAuthenticator("api", mailgunKey);
                    RestRequest restRequest = new RestRequest();
                    restRequest.AddParameter("domain", mailgunDomain, ParameterType.UrlSegment);
                    restRequest.Resource = "{domain}/messages";
                    restRequest.AddParameter("from", fromEmail);
                    if (!string.IsNullOrWhiteSpace(to))
                    {
                        restRequest.AddParameter("to", to);
                    }
                    if (!string.IsNullOrWhiteSpace(cc))
                    {
                        restRequest.AddParameter("cc", cc);
                    }
                    if (!string.IsNullOrWhiteSpace(bcc))
                    {
                        restRequest.AddParameter("bcc", bcc);
                    }
                    // attachment is a file path, and RestSharp reads the file into the multipart
                    // POST.
                    if (!string.IsNullOrWhiteSpace(attachment))
                    {
                        restRequest.AddFile("attachment", attachment);
                    }
                    restRequest.AddParameter("subject", "Communication Management | " + serviceName + " | Service Error Occured");
                    restRequest.AddParameter("html", Mail);
                    restRequest.Method = Method.POST;
                    restClient.Execute(restRequest);
                }
            }
            catch { }
        }

        /// <summary>
        /// Decodes each raw field as "~"-separated roles, each holding "|"-separated entries. An
        /// entry whose first ":"-part is "P" lists personal addresses after the colon; any other
        /// entry lists addresses before it. The strategy decides where each kind goes, and
        /// unsubscribed addresses are dropped.
        /// </summary>
        public Recipient GetRecipient(string to, string cc, string bcc, string emailStrategy, string from, long domainID)
        {
            // An unknown strategy returns this Recipient with no groups set.
            Recipient recipient = new Recipient();
            ToCcBcc officialAddress = new ToCcBcc();
            ToCcBcc personalAddress = new ToCcBcc();
            // Default Recipients: personal entries are ignored, and only the addresses before the
            // colon are used.
            if (string.Equals(emailStrategy, "Default Recipients", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(to))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in to.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID) && !string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                // Duplicates are removed within one field, by exact
                                                // case-sensitive match. The same address can still
                                                // appear in both To and CC.
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    // Each new address opens its own EventProcessing_BL
                                                    // to check for an unsubscribe for this from/domain
                                                    // pair. Unsubscribed addresses are left out.
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The To field becomes a comma list of the kept addresses, in first-seen
                    // order.
                    officialAddress.To = string.Join(",", primary);
                }
                if (!string.IsNullOrWhiteSpace(cc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in cc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID) && !string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    officialAddress.CC = string.Join(",", primary);
                }
                if (!string.IsNullOrWhiteSpace(bcc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in bcc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID) && !string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    officialAddress.BCC = string.Join(",", primary);
                }
                // The official group is set even when every field was empty. Send then logs the
                // item as "Invalid recipients".
                recipient.officialAddress = officialAddress;
            }
            else if (string.Equals(emailStrategy, "Either OR", StringComparison.OrdinalIgnoreCase))
            {
                // Either OR: addresses before the colon are primary and personal entries are
                // secondary. Secondary is used only when no primary address survives.
                if (!string.IsNullOrWhiteSpace(to))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in to.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                secondary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (primary.Count == 0)
                    {
                        officialAddress.To = string.Join(",", secondary);
                    }
                    else
                    {
                        officialAddress.To = string.Join(",", primary);
                    }
                }
                if (!string.IsNullOrWhiteSpace(cc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in cc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                secondary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The same fallback is applied to CC on its own, so CC can fall back even when
                    // To did not.
                    if (primary.Count == 0)
                    {
                        officialAddress.CC = string.Join(",", secondary);
                    }
                    else
                    {
                        officialAddress.CC = string.Join(",", primary);
                    }
                }
                if (!string.IsNullOrWhiteSpace(bcc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in bcc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                secondary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // BCC falls back separately as well.
                    if (primary.Count == 0)
                    {
                        officialAddress.BCC = string.Join(",", secondary);
                    }
                    else
                    {
                        officialAddress.BCC = string.Join(",", primary);
                    }
                }
                recipient.officialAddress = officialAddress;
            }
            else if (string.Equals(emailStrategy, "Single email TO Multiple IDs", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(to))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in to.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                // Personal addresses are also added to primary here,
                                                                // so secondary stays empty and the Concat below
                                                                // yields primary.
                                                                primary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Addresses keep their first-seen order across roles.
                    officialAddress.To = string.Join(",", primary.Concat(secondary));
                }
                if (!string.IsNullOrWhiteSpace(cc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in cc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                primary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    officialAddress.CC = string.Join(",", primary.Concat(secondary));
                }
                if (!string.IsNullOrWhiteSpace(bcc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in bcc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                primary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    officialAddress.BCC = string.Join(",", primary.Concat(secondary));
                }
                recipient.officialAddress = officialAddress;
            }
            else if (string.Equals(emailStrategy, "Separate email TO Multiple IDs", StringComparison.OrdinalIgnoreCase))
            {
                // Separate email TO Multiple IDs: other addresses form the official group and
                // personal addresses form the personal group. Send then gives each address its own
                // message.
                if (!string.IsNullOrWhiteSpace(to))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in to.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                secondary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    officialAddress.To = string.Join(",", primary);
                    personalAddress.To = string.Join(",", secondary);
                }
                if (!string.IsNullOrWhiteSpace(cc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in cc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                secondary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // CC is split between the two groups the same way, although Send sends only To
                    // under this strategy.
                    officialAddress.CC = string.Join(",", primary);
                    personalAddress.CC = string.Join(",", secondary);
                }
                if (!string.IsNullOrWhiteSpace(bcc))
                {
                    List<string> primary = new List<string>();
                    List<string> secondary = new List<string>();
                    foreach (string role in bcc.Split("~"))
                    {
                        if (!string.IsNullOrWhiteSpace(role))
                        {
                            foreach (string mailID in role.Split("|"))
                            {
                                if (!string.IsNullOrWhiteSpace(mailID))
                                {
                                    if (string.Equals(mailID.Split(":")[0], "P", StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!string.IsNullOrWhiteSpace(mailID.Split(":")[1]))
                                        {
                                            foreach (string mail in mailID.Split(":")[1].Split(","))
                                            {
                                                if (!string.IsNullOrEmpty(mail))
                                                {
                                                    if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                    {
                                                        using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                        {
                                                            if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                            {
                                                                secondary.Add(mail);

                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(mailID.Split(":")[0]))
                                    {
                                        foreach (string mail in mailID.Split(":")[0].Split(","))
                                        {
                                            if (!string.IsNullOrEmpty(mail))
                                            {
                                                if (secondary.IndexOf(mail) == -1 && primary.IndexOf(mail) == -1)
                                                {
                                                    using (var eventProcessing = new EventProcessing_BL(configuration, connectionString))
                                                    {
                                                        if (!eventProcessing.CheckForEmailUnubscribe(mail, from, domainID))
                                                        {
                                                            primary.Add(mail);

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    officialAddress.BCC = string.Join(",", primary);
                    personalAddress.BCC = string.Join(",", secondary);
                }
                recipient.officialAddress = officialAddress;
                // The personal group is returned only when at least one of its fields is
                // non-empty. Otherwise personalAddress stays null.
                if (!string.IsNullOrEmpty(personalAddress.To) || !string.IsNullOrEmpty(personalAddress.CC) || !string.IsNullOrEmpty(personalAddress.BCC))
                {
                    recipient.personalAddress = personalAddress;
                }
            }
            return recipient;
        }

        /// <summary>
        /// Empty: the class holds no disposable resources, because each EventProcessing_BL is
        /// disposed where it is created.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
