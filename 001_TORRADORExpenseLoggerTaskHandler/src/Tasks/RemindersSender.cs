/*
 * Emails each user's due reminders at most once per calendar day, while its timestamp file can be
 * read, using that file beside the assembly as the gate. ExecuteTask checks Enabled first, then
 * calls MustSendReminders, which reads and rewrites the file; users are loaded from the repository
 * only when it returns true. For each user, the stored reminder-days option decides whether
 * reminders for a later date are added to today's. Every reminder flagged for email is formatted
 * from the reminder template and sent. Send failures are logged per reminder and turned into an
 * EmailerFailure result without stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using TORRADOR.ExpenseLogger.DomainModel.Abstract;
using TORRADOR.ExpenseLogger.DomainModel.Entities;
using TORRADOR.Library.Email;

namespace TORRADOR.ExpenseLogger.TaskHandler.Tasks
{
    public class RemindersSender : ITask
    {
        private static readonly ILog m_log = LogManager.GetLogger(typeof(RemindersSender));

        public ISqlRepository Repository { get; private set; }

        public IEmailer Emailer { get; private set; }

        public RemindersSender(string name, bool isEnabled, ISqlRepository repository, IEmailer emailer)
        {
            Name = name;
            Enabled = isEnabled;
            Repository = repository;
            Emailer = emailer;
        }

        /// <summary>
        /// Returns false only when the cached timestamp's date is today or later. Only dates are
        /// compared, so a stamp from 23:59 yesterday already allows a run at 00:01. A read or parse
        /// failure is logged and treated as "send". The new stamp is written before any email goes
        /// out, so a run whose sends fail still uses up the day.
        /// </summary>
        public bool MustSendReminders()
        {
            string cacheFile = Assembly.GetExecutingAssembly().Location + @"\..\..\Cache\reminders-sender.txt";
            try
            {
                string dir = Path.GetDirectoryName(cacheFile);
                // Creates the Cache folder on first use so the write below has somewhere to go.
                if (Directory.Exists(dir) == false) Directory.CreateDirectory(dir);
                if (File.Exists(cacheFile))
                {
                    string text = File.ReadAllText(cacheFile);
                    DateTime cachedTimestamp = DateTime.Parse(text);
                    if (DateTime.Now.Date - cachedTimestamp.Date < new TimeSpan(1, 0, 0, 0))
                        return false;
                }
            }
            catch (Exception ex)
            {
                m_log.Error("TORRADOR.ExpenseLogger.TaskHandler.Tasks.RemindersSender.MustSendReminders: Reminders timestamp file could not be updated", ex);
            }
            try
            {
                // Overwrites the stamp on every call that reaches here, including after a failed
                // read or parse.
                File.WriteAllText(cacheFile, DateTime.Now.ToString("dd-MMM-yyyy hh:mm:ss"));
            }
            catch (Exception ex)
            {
                m_log.Error("TORRADOR.ExpenseLogger.TaskHandler.Tasks.RemindersSender.MustSendReminders: Unable to write reminders timestamp file", ex);
            }
            return true;
        }

        #region ITask Members

        public string Name { get; private set; }

        public bool Enabled { get; private set; }

        public ProcessResult ExecuteTask()
        {
            ProcessResult result = new ProcessResult(ProcessResult.ECode.Success, "", "");
            // A disabled task returns ProcessDisabled without calling MustSendReminders, so the
            // timestamp file is left untouched.
            if (Enabled)
            {
                if (MustSendReminders())
                {
                    var users = Repository.GetUsers().ToArray();
                    foreach (User u in users)
                    {
                        UserOption opt = Repository.GetUserOptions(u.Id);
                        IEnumerable<Reminder> reminders = Repository.GetReminders(DateTime.Now, u);
                        // The enum's numeric value is used as the day offset for the second
                        // lookup, so reminders due that many days ahead are appended to today's;
                        // NoReminders and any unlisted value leave only today's reminders.
                        switch (opt.ReminderDays)
                        {
                            case DomainModel.Concrete.ReminderSettings.EReminderDays.NoReminders:
                                break;
                            case DomainModel.Concrete.ReminderSettings.EReminderDays.In4Days:
                                reminders = reminders.Concat(Repository.GetReminders(DateTime.Now.AddDays((double)opt.ReminderDays), u));
                                break;
                            case DomainModel.Concrete.ReminderSettings.EReminderDays.InAWeek:
                                reminders = reminders.Concat(Repository.GetReminders(DateTime.Now.AddDays((double)opt.ReminderDays), u)); 
                                break;
                        }
                        foreach (Reminder _rem in reminders)
                        {
                            try
                            {
                                // Reminders saved with SendEmail false, such as those
                                // TestDataInserter creates, are skipped without any log entry.
                                if (_rem.SendEmail == false)
                                {
                                    continue;
                                }
                                string _subject = string.Format("ExpenseLogger System: Reminder for {0}", _rem.Date.ToString("dd-MMM-yyyy"));
                                string _template = Emailer.GetTemplate(EmailTemplates.ReminderEmail);
                                // Fills {0} with the user's name and {1} with the reminder
                                // description; a template using a higher index makes Format throw,
                                // which the catch below records as an emailer failure.
                                string _msg = string.Format(_template, u.Name, _rem.Description);
                                Emailer.SendMail(u.Email, _subject, _msg);
                                m_log.Info("TORRADOR.ExpenseLogger.TaskHandler.Tasks.RemindersSender.SendEmails: Email sent successfully. Reminder id: " + _rem.Id + ", User email: " + u.Email + ".");
                            }
                            catch (Exception emailerr)
                            {
                                string msg = "TORRADOR.ExpenseLogger.TaskHandler.Tasks.RemindersSender.SendEmails: Unable to send email. Reminder id: " + _rem.Id + ", User email: " + u.Email + ".";
                                m_log.Error(msg, emailerr);
                                // Each failure replaces the result, so the returned result carries
                                // the last failing reminder's exception while the remaining
                                // reminders are still tried.
                                result = new ProcessResult(ProcessResult.ECode.EmailerFailure, emailerr);
                            }
                        }
                    }
                }
                else
                    m_log.Info("TORRADOR.ExpenseLogger.TaskHandler.Tasks.RemindersSender.SendEmails: No reminder emails to be sent now");
            }
            else
                result = new ProcessResult(ProcessResult.ECode.ProcessDisabled, "This task has been disabled", "");
            return result;
        }

        #endregion
    }
}
