/*
 * Runs as a hosted background worker that turns migration events into e-mails. Events arrive from
 * the "mailnotification" event bus and are placed on a blocking queue by the handler. The worker
 * loop takes one event at a time and loads that project's pending notifications for the event's
 * template. It then sends one mail per notification through a producer-consumer whose delegate
 * writes each notification's status and error back to the repository. The loop waits for each
 * batch before taking the next event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PrinoVex.Web.Common;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.DataProvider.Model;
using PrinoVex.Web.DataProvider.Model.Master;
using PrinoVex.Web.ExecutionService.Helpers;
using System.Net.Mail;
using System.Collections.Concurrent;
using System.Linq;

namespace PrinoVex.Web.ExecutionService.WorkerService
{
    public class MailService : BackgroundService
    {
        /// <summary>
        /// Returns the same bus instance that the constructor fetched. The worker subscribes to it
        /// when it starts.
        /// </summary>
        public IEventBus MailNotificationEventBus { get => _mailNotificationEventBus; }

        private readonly ILogger<MailService> _logger;
        private readonly IEventBus _mailNotificationEventBus;

        /// <summary>
        /// Holds events between the bus callback and the worker loop. No capacity is given, so the
        /// queue is unbounded and adding never waits for space.
        /// </summary>
        private readonly BlockingCollection<MigrationEvent> _blockingCollection;
        public MailService(ILogger<MailService> Logger)
        {
            _blockingCollection = new BlockingCollection<MigrationEvent>();
            _logger = Logger;
            _mailNotificationEventBus = EventBus.GetInstance("mailnotification");
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Subscribing to the mail notification event
            MailNotificationEventBus.Subscribe<MigrationEvent>(OnNotificationEvent);
            // The whole loop runs inside Task.Run, so ExecuteAsync's task completes only when the
            // loop exits after cancellation.
            await Task.Run(async () =>
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        // TryTake waits with no timeout until an event arrives. If stoppingToken
                        // is cancelled, BlockingCollection throws OperationCanceledException,
                        // which the outer catch logs before the while condition ends the loop.
                        var migrationEvent = await Task.Run(() =>
                        {
                            MigrationEvent response;
                            // Waiting for response to appear in the blocking queue
                            if (_blockingCollection.TryTake(out response, Timeout.Infinite, stoppingToken))
                                return response;
                            return null;
                        });
                        // A null event, for example a null payload queued by the handler, is
                        // logged and skipped without touching any repository.
                        if (migrationEvent == null)
                        {
                            _logger.LogError("### Unable to fetch messages from Blocking Collection");
                            continue;
                        }
                        // One repository is opened per event, scoped to the event's project name.
                        // It is passed to every mail item in the batch, so all status updates go
                        // through it.
                        IRepository repository = new Repository(migrationEvent.ProjectName);
                        // Both sides are compared as ints. Only notifications that are Pending and
                        // whose template ID equals the event's NotificationID are picked.
                        var notificationList = repository.MasterRepo.NotificationRepo.Search(x => (int)x.Status == (int)ExecutionStatus.Pending && (int)x.NotificationTemplateId == (int)migrationEvent.NotificationID).ToList();
                        // An event with nothing pending is dropped quietly, without a project
                        // lookup or a log entry.
                        if (notificationList.Count == 0)
                        {
                            continue;
                        }
                        var project = repository.MasterRepo.ProjectRepo.Get(x => x.Name == migrationEvent.ProjectName);
                        if(project == null)
                        {
                            _logger.LogError("### Project Not Found : "+ migrationEvent.ProjectName);
                            continue;
                        }
                        // Only the start event (StartEvent, or EvenBeforeMigrationId as the handler
                        // stamps it) maps to a template; any other ID yields null, and
                        // dereferencing it inside the consumer lands in its catch, so each
                        // notification is recorded as MailFailure.
                        var notificationItem = GetNotificationItem(project,migrationEvent.NotificationID);
                        // For each notification, the delegate first marks it Inprogress and saves
                        // it before any lookup or send. Every path then reaches the finally block.
                        // That block overwrites the Inprogress start value with Completed or Error
                        // and saves it again.
                        var _serialProducerConsumer = new ProducerConsumer<NotificationMailItem>("Mail", 5, (NotificationContext) =>
                        {
                            var dbResponse = ExecutionStatus.Inprogress;
                            Error outputError=null;
                            try
                            {
                                NotificationContext.Notification.Status = ExecutionStatus.Inprogress;
                                NotificationContext.Repository.MasterRepo.NotificationRepo.Update(NotificationContext.Notification);
                                var User = NotificationContext.Repository.MasterRepo.UserRepo.Get(x => x.SourceEmailID == NotificationContext.Notification.Recipient);
                                // An unknown recipient address records MailAddressNotFound. The
                                // return still runs the finally block, so the Error status is
                                // saved.
                                if(User == null)
                                {
                                    _logger.LogError("### Unable To Find User with email : " + NotificationContext.Notification.Recipient);
                                    dbResponse = ExecutionStatus.Error;
                                    outputError = new Error(ErrorCode.MailAddressNotFound, new Exception("User Not Found"));
                                    return;
                                }
                                MailMessage _smtpMessage = new MailMessage();
                                _smtpMessage.To.Add(User.SourceEmailID);
                                _smtpMessage.Subject = NotificationContext.NotificationItem.Subject;
                                _smtpMessage.IsBodyHtml = NotificationContext.NotificationItem.IsBodyHtml;
                                // The placeholder is replaced by first and last name joined with a
                                // space. For example, "Hi {{###UserName###}}" for Ann Lee becomes
                                // "Hi Ann Lee". A null Body throws here and is recorded as
                                // ExceptionOccoured.
                                _smtpMessage.Body = (NotificationContext.NotificationItem.Body).Replace("{{###UserName###}}",User.FirstName + " " + User.LastName);
                                SMTPHelper.SendMail(NotificationContext.Project.ProjectSettings.SMTPConfig, _smtpMessage);
                                // Completed is set only once SendMail returns without throwing.
                                // Any exception from the SMTP call goes to the catch below
                                // instead.
                                dbResponse = ExecutionStatus.Completed;
                                return;
                            }
                            catch (Exception e)
                            {
                                _logger.LogError($"### Unable to send mail to '{NotificationContext.Notification.Recipient}' with exception : {e}");
                                dbResponse = ExecutionStatus.Error;
                                outputError = new Error(ErrorCode.ExceptionOccoured, e);
                            }
                            finally
                            {
                                // Writing the error as well as the status means a Completed run
                                // stores a null error, while failed runs keep their Error object.
                                NotificationContext.Notification.Status = dbResponse;
                                NotificationContext.Notification.Error = outputError;
                                NotificationContext.Repository.MasterRepo.NotificationRepo.Update(NotificationContext.Notification);
                            }
                        });
                        // The consumer starts before items are added. AddingCompleted and
                        // WaitToFinish follow, and the loop blocks here until this batch is done
                        // before it dequeues the next event.
                        _serialProducerConsumer.StartConsumer();
                        foreach (Notification notification in notificationList)
                            _serialProducerConsumer.AddItem(new NotificationMailItem(notification, notificationItem, project, repository));
                        _serialProducerConsumer.AddingCompleted();
                        _serialProducerConsumer.WaitToFinish();
                    }
                    catch (Exception e)
                    {
                        // Any failure is caught here so the loop keeps running. This includes a
                        // failed repository call or the cancellation exception from TryTake.
                        _logger.LogError($"### Mail service error : {e}");
                    }
                }
            });
        }
        /// <summary>
        /// Queues the received mail notification event for the worker
        /// </summary>
        /// <param name="migrationEvent"></param>
        private void OnNotificationEvent(EventMessage<MigrationEvent> migrationEvent)
        {
            try
            {
                // TryAdd's result is not checked. On an unbounded collection that is still open
                // for adding, it succeeds.
                _blockingCollection.TryAdd(migrationEvent.Payload);
            }
            catch (Exception e)

            {
                _logger.LogError($"Error in mail service {e}");
            }
        }

        /// <summary>
        /// Both start-event IDs map to the project's OnStartEvent template.
        /// </summary>
        private NotificationItem GetNotificationItem(Project project,NotificationTemplateId notificationTemplateId)
        {
            switch (notificationTemplateId)
            {
                case NotificationTemplateId.StartEvent:
                case NotificationTemplateId.EvenBeforeMigrationId:
                    return project.ProjectSettings.NotificationSettings.OnStartEvent;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Carries everything the consumer delegate needs for one mail: the notification row to
        /// update, the template to render, the project whose SMTP settings are used, and the
        /// repository that saves the status.
        /// </summary>
        internal class NotificationMailItem
        {
            public Notification Notification { get; private set; }
            public NotificationItem NotificationItem { get; private set; }
            public Project Project { get; private set; }
            public IRepository Repository { get; private set; }
            public NotificationMailItem(DataProvider.Model.Master.Notification n, DataProvider.Model.Master.NotificationItem no, DataProvider.Model.Master.Project p, IRepository iR)
            {
                Notification = n;
                NotificationItem = no;
                Project = p;
                Repository = iR;
            }
        }
    }
}
