/*
 * Runs the license update on a one-shot timer. Each run calls UpdateLocalLicenses and, unless
 * stopped, schedules the next run through StartShedule, which builds a new timer due HoursInterval
 * hours later. lockObject keeps a run and StopShedule from overlapping, and stopped tells a
 * finishing run not to reschedule.
 */
using System;
using System.Threading;
using ElreNix.Interfaces.Services;
using ElreNix.Model;
using ElreNix.Services.LicensesUpdaterManager;
using log4net;

namespace ElreNix.Services.TimerShedulerManager
{
   public class TimerShedulerManager:IShedulerService
    {
       private readonly ILicensesUpdaterService licensesUpdaterService;

       private Timer schedular;
       private readonly ILog logger = LogManager.GetLogger(typeof(TimerShedulerManager));
       private readonly object lockObject = new object();
       private bool stopped;

       public TimerShedulerManager()
       {
            licensesUpdaterService = new LicensesUpdaterManager.LicensesUpdaterManager();
        }

       public void StartShedule()
       {
           logger.Info("Start schedule");
           stopped = false;
           try
           {
               UpdateLicensesPeriodicalStartInit();
           }
           catch (Exception e)
           {
               logger.Fatal(e.Message, e);
           }
       }

       public  void StopShedule()
       {
           // Waits for a running update, so that the next run it sets is the one stopped.
           lock (lockObject)
           {
               stopped = true;
               schedular.Dispose();
           }
       }

       #region Периодическая отправка 
       /// <summary>
       /// Начало инициализации периодической выгрузки
       /// </summary>
       private  void UpdateLicensesPeriodicalStartInit()
       {
           // The Timeout.Infinite period set below makes the timer fire only once; repeated runs
           // come only from the callback calling StartShedule again.
           schedular = new Timer(SchedularCallback);

           double hoursInterval = Configuration.HoursInterval;
         
           DateTime nextRunTime = DateTime.UtcNow.AddHours(hoursInterval);

           if (DateTime.UtcNow > nextRunTime)
           {
               nextRunTime = nextRunTime.AddHours(hoursInterval);
           }

           TimeSpan timeSpan = nextRunTime.Subtract(DateTime.UtcNow);
           // Example: HoursInterval 6 gives about 21,600,000 ms. Intervals above about 596 hours
           // exceed the int range, so Convert.ToInt32 throws and StartShedule logs the error as
           // fatal without scheduling a run.
           int dueTimeInt = Convert.ToInt32(timeSpan.TotalMilliseconds);

           schedular.Change(dueTimeInt, Timeout.Infinite);
       }

       /// <summary>
       /// Отработка выполнения требуемого действия
       /// </summary>
       private void SchedularCallback(object e)
       {
           // If the lock is already held, by StopShedule or by another run, this run is skipped
           // and does not reschedule.
           if (!Monitor.TryEnter(lockObject))
           {
               return;
           }
           logger.Info("Scheduling task executing");

           try
           {
               licensesUpdaterService.UpdateLocalLicenses();
           }
           catch (Exception ex)
           {
               logger.Error(ex.Message, ex);
           }
           finally
           {
               if (!stopped)
               {
                   StartShedule();
               }
               Monitor.Exit(lockObject);
           }
       }
       #endregion
   }
}
