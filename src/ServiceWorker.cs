/*
 * Hosts one long-running send loop driven by configuration. The constructor reads the service and
 * connection names and builds the CommunicationService, and ExecuteAsync moves Run onto a
 * thread-pool task. Run reads the provider list and run settings once, mails a start notice, then
 * repeats the campaign or the normal send until cancellation. An exception from a pass is logged
 * under this domain, thread and mode, then mailed with that log's path, and the loop goes on.
 * StopAsync mails a stop notice after the base shutdown finishes.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Violet.Communication.Models.Configuration;

namespace Violet.Communication.Services
{
    /// <summary>
    /// Runs one service instance: mails that it started, sends batch after batch until stopped,
    /// logs and mails an exception that escapes a batch, and mails that it stopped.
    /// </summary>
    public class ServiceWorker : BackgroundService
    {
        readonly IConfiguration configuration;
        readonly CommunicationService communicationService;
        readonly string serviceName;

        public ServiceWorker(IConfiguration iconfiguration)
        {
            configuration = iconfiguration;
            serviceName = iconfiguration["ServiceName"];
            communicationService = new CommunicationService(iconfiguration, iconfiguration["ConnectionName"]);
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Task.Run keeps the blocking loop off the host's start-up path. Passing the token
            // only keeps the task from starting if stopping was already requested.
            return Task.Run(() => Run(stoppingToken), stoppingToken);
        }

        void Run(CancellationToken stoppingToken)
        {
            // A missing APIDetails section gives an empty list rather than null, so both send
            // calls always receive a list.
            IList<APIDetail> aPIs = configuration.GetSection("APIDetails").Get<List<APIDetail>>() ?? new List<APIDetail>();
            Guid communicationMode = configuration.GetValue<Guid>("CommunicationMode");
            string mode = configuration["Mode"];
            string domainID = configuration["DomainID"];
            // DomainID must parse as a long. If it does not, Run throws here, before the try block
            // and before the start mail, so no exception mail is sent either.
            long domain = long.Parse(domainID);
            string threadID = configuration["ThreadID"];
            bool isCampaign = configuration.GetValue<bool>("IsCampaign");
            communicationService.SendServiceStartMail(serviceName);
            LoggingService loggingService = new LoggingService(domainID, threadID, mode);
            // There is no delay between passes: the next batch starts as soon as the previous one
            // returns or fails.
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    if (isCampaign)
                    {
                        communicationService.CampaignSend(aPIs, communicationMode, mode, domain, threadID);
                    }
                    else
                    {
                        communicationService.Send(aPIs, communicationMode, mode, domain, threadID);
                    }
                }
                catch (Exception ex)
                {
                    loggingService.AddExceptionInLogs(domainID, threadID, mode, new CustomLog()
                    {
                        ServiceName = serviceName,
                        ErrorOccurredOn = DateTime.Now,
                        Message = ex.Message,
                        InnerExceptionMessage = ex.InnerException?.Message,
                        StackTrace = ex.StackTrace
                    });
                    // The attached path is
                    // BaseDirectory/domain/thread/mode/exception-logs/logs.log, built from the
                    // same three values the LoggingService was given.
                    communicationService.SendServiceExceptionMail(serviceName, ex, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, domainID, threadID, mode, "exception-logs", "logs.log"));
                }
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            await base.StopAsync(cancellationToken);
            communicationService.SendServiceStopMail(serviceName);
        }
    }
}
