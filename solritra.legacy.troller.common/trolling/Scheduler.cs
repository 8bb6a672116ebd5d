using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using solritra.legacy.troller.common.rest;
using solritra.legacy.troller.common.plugin;
using solritra.legacy.troller.common.configuration;
using solritra.legacy.troller.common.misc;
using solritra.legacy.troller.common.legacyTypes;
using log4net;

namespace solritra.legacy.troller.common.trolling
{
    /// <summary>
    /// <para>
    /// This is the core class for the whole SOLRITRA Scheduler process.  This is a generic
    /// class that supports an automatic process through a main scheduled worker thread and an on-demand
    /// ad-hoc worker thread.
    /// </para>
    /// 
    ///     The main thread runs after an initial pause configured through the <code>mainDelayMinutes</code>.
    ///     During this phase the scheduler determines the set of booking requests that need to find calendar time
    ///     within SOLRITRA.
    /// 
    ///     NOTE: I found the following threading statements and it is still valid, so want to repeat it:
    /// 
    ///     A. Multithreading
    ///     1. The ..MainTimer.Interval takes milliseconds
    ///     2. Timers require a separate thread from the main thread
    ///     http://www.codeproject.com/Reports/33210/Understanding-Systemthreading-Timer.aspx
    /// 
    /// </summary>
    public class Scheduler
    {
        #region statics
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Scheduler).Name);

        public static String RESOURCE_MAPPED = "resource_profile_mapped";
        public static String RESOURCE_UNMAPPED = "resource_profile_unmapped";
        public static String BOOKING_REQUEST = "booking_request";

        /// <summary>
        /// profileMutex serializes only writes of the profile file; reads in readResourceProfiles
        /// do not take it, and the static field is shared by every Scheduler instance.
        /// </summary>
        private static Mutex profileMutex = new Mutex();
        /// <summary>
        /// cycleMutex serializes MainCycleProcess against mainProcessorComplete. A Mutex is owned
        /// by a thread and is reentrant, so the same thread can wait on it again without blocking.
        /// </summary>
        private static Mutex cycleMutex = new Mutex();
        #endregion

        #region member variables/properties
        private int heartbeatPerMinuteCounter;
        private SOLRITRASchedulingPlugin _activePlugin;
        private SchedulerProcessor mainWorker;
        private System.Timers.Timer mainTimer;
        private System.Threading.Thread mainWorkerThread;
        private System.Timers.Timer solritraHeartbeatTimer;
        private bool _forcedProcess;
        private bool requiresOneWorker;
        private SchedulerProcessor adhocWorker;
        private System.Threading.Thread adhocWorkerThread;
        /// <summary>
        /// Guards adhocWorker and adhocWorkerThread, which the heartbeat, the ad-hoc worker's
        /// completion and shutDown all change.
        /// </summary>
        private readonly object adhocLock = new object();
        private ServerInfo solritraServerInfo;
        private bool _cycleInProgress;
        private long initialMem;
        private long cycleStartMem;
        private long cycleEndMem;
        private String solritraUrl;
        private String username;
        private String password;
        private String trollerName;
        private String maxDeleteSegment;
        private int heartbeatSeconds = 5;
        private int mainDelayMinutes = 15;
        private String pluginName = "";
        private DateTime _expiryTime = DateTime.UtcNow.AddDays(-30);
        private DateTime initializeTime = DateTime.UtcNow;
        private DateTime lastTrollTime = DateTime.UtcNow;
        private resourceProfiles _profiles = new resourceProfiles();
        private long reportAgingDays = 90;
        private String _pluginError = "";
        #endregion

        public Scheduler()
        {
        }

        /// <summary>
        /// The finalizer only flags the worker to abort and drops references. It does not stop the
        /// timers or release the plugin; that is left to shutDown.
        /// </summary>
        ~Scheduler()
        {
            if (mainWorker != null)
            {
                mainWorker.abort = true;
            }
            mainWorker = null;
            mainWorkerThread = null;
        }

        public void shutDown()
        {
            // A forced cycle would keep stopMainTimer from stopping the timer.
            this._forcedProcess = false;
            stopMainTimer();
            stopHeartbeatTimer();

            if (_activePlugin != null)
            {
                _activePlugin.releasePlugin();
            }
            _activePlugin = null;
            if (mainWorker != null)
            {
                mainWorker.abort = true;
            }
            mainWorker = null;
            if (mainWorkerThread != null)
            {
                // Thread.Abort raises ThreadAbortException inside processWork wherever it happens
                // to be. Setting the abort flag first gives the worker a chance to stop cleanly.
                mainWorkerThread.Abort();
            }
            mainWorkerThread = null;
            lock (adhocLock)
            {
                if (adhocWorker != null)
                {
                    adhocWorker.abort = true;
                    if (adhocWorkerThread != null)
                    {
                        adhocWorkerThread.Abort();
                    }
                    adhocWorker.cleanup();
                }
                adhocWorker = null;
                adhocWorkerThread = null;
            }
        }

        public bool initialize(String pluginName)
        {
            if (pluginName == null || Equals(pluginName, ""))
            {
                return false;
            }
            // This plugin is held to a single SchedulerProcessor for the whole process life. The
            // main worker is created once in initialize and reused, and ad-hoc requests are routed
            // to it.
            if (String.Equals(pluginName.ToLower(), PluginConstants.GROUPWISE.ToLower()))
            {
                this.requiresOneWorker = true;
            }

            this.pluginName = pluginName;

            this._activePlugin = new SOLRITRASchedulingPlugin();
            if (this._activePlugin == null)
            {
                return false;
            }
            if (!this._activePlugin.initialize(pluginName))
            {
                return false;
            }

            //config and plugin config sections
            INIFile iniFile = new INIFile(INIFile.configFile);

            string cycleDelay = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", null);
            string pluginCycleDelay = iniFile.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", null);
            string hbSeconds = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, "SOLRITRAHeartbeatSeconds");

            String theCycleDelay;
            int tempCycleDelay;

            // The delay key may sit in either section. The copy in the general section is always
            // deleted, and the result is written to the plugin section, so later runs read only
            // the plugin key.
            if (cycleDelay == null && pluginCycleDelay == null)
            {
                theCycleDelay = 15.ToString();
                iniFile.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", 15.ToString());
            }
            else if (cycleDelay != null && pluginCycleDelay == null)
            {
                iniFile.deleteKeyValue(INIFile.CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes");
                // A non-numeric value gives 0, which the range check turns into 15.
                Int32.TryParse(cycleDelay, out tempCycleDelay);
                // Accepted range is 5..30 minutes inclusive; anything outside becomes 15.
                if ((tempCycleDelay < 5) || (30 < tempCycleDelay))
                {
                    theCycleDelay = 15.ToString();
                }
                else
                {
                    theCycleDelay = cycleDelay;
                }
                iniFile.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", theCycleDelay);
            }
            else if (cycleDelay == null && pluginCycleDelay != null)
            {
                Int32.TryParse(pluginCycleDelay, out tempCycleDelay);
                if ((tempCycleDelay < 5) || (30 < tempCycleDelay))
                {
                    theCycleDelay = 15.ToString();
                    iniFile.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", theCycleDelay);
                }
                else
                {
                    theCycleDelay = pluginCycleDelay;
                }
            }
            else
            {
                iniFile.deleteKeyValue(INIFile.CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes");
                Int32.TryParse(pluginCycleDelay, out tempCycleDelay);
                if ((tempCycleDelay < 5) || (30 < tempCycleDelay))
                {
                    theCycleDelay = 15.ToString();
                    iniFile.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", theCycleDelay);
                }
                else
                {
                    theCycleDelay = pluginCycleDelay;
                }
            }

            this.solritraUrl = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_URL);
            this.username = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_USER);
            this.password = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_PASSWORD);
            this.trollerName = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_TROLLER_ID);
            this.maxDeleteSegment = iniFile.GetValue(INIFile.CONFIGURATION_SECTION, INIFile.SOLRITRA_MAX_DELETE_SEGMENT, "1500");
            iniFile = null;

            // TryParse sets heartbeatSeconds to 0 on failure before the fallback to 5. A null
            // setting also fails here.
            if (!(Int32.TryParse(hbSeconds, out heartbeatSeconds)))
            {
                heartbeatSeconds = 5;
            }
            if (!(Int32.TryParse(theCycleDelay, out mainDelayMinutes)))
            {
                mainDelayMinutes = 15;
            }

            // The heartbeat is clamped to 5..15 seconds, so the per-minute counter stays between 4
            // and 12. For example, 60 / 5 = 12 ticks between periodic log lines.
            if (heartbeatSeconds < 5 || heartbeatSeconds > 15) { heartbeatSeconds = 5; }
            // This is the number of heartbeats in one minute. It counts down in the heartbeat
            // handler and in ProcessMessages to limit the "periodic log" lines to about one per
            // minute.
            heartbeatPerMinuteCounter = 60 / heartbeatSeconds;

            if (mainDelayMinutes < 5 || mainDelayMinutes > 30)
            {
                mainDelayMinutes = 15;
                iniFile.SetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, "SOLRITRATrollerDelayMinutes", mainDelayMinutes.ToString());
            }

            SOLRITRARestClient restClient = newRestClient();
            this.solritraServerInfo = restClient.getServerInfo();
            if (this.solritraServerInfo == null)
            {
                log.Error("Unable to access SOLRITRA Server Info. Check connection to SOLRITRA Server at: " + restClient.SOLRITRAUrl);
            }
            this.releaseRestClient(restClient);
            

            string trollVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            log.Warn("SOLRITRA Scheduler Version: " + trollVersion.Substring(0, trollVersion.Length - 2));

            log.Info("SOLRITRA Application time:  " + this.solritraApplicationTime.ToString());
            log.Info("Scheduler OS time:     " + DateTime.Now.ToString());
            log.Info("Current UTC time:      " + DateTime.UtcNow.ToString());
            // solritraApplicationTime is already UTC plus the server offset. The daily rollover check
            // in solritraHeartbeatElapsed compares against this date.
            this.initializeTime = this.solritraApplicationTime.ToUniversalTime();
            log.Info("Initialization time:   " + this.initializeTime.ToString());
            
            log.Info("Heartbeat to SOLRITRA:      " + heartbeatSeconds.ToString() + " seconds.");
            log.Info("MainCycle pause:       " + mainDelayMinutes.ToString() + " minutes between cycles.");

            // If server info could not be read above, this returns false and _expiryTime keeps its
            // default of UtcNow minus 30 days.
            this.calculateExpiryDate();
            // Read resource profile data
            this.readResourceProfiles();
            // In single-worker mode the worker must exist before the first cycle. The other mode
            // builds a fresh worker in each MainCycleProcess.
            if (this.requiresOneWorker)
            {
                this.createMainWorker();
            }

            if (mainTimer != null)
            {
                stopMainTimer();
                mainTimer.Close();
                mainTimer = null;
            }
            // Timers are created but not started here. startMainProcessingCycle starts the
            // heartbeat, and the main timer starts only after a failed cycle start or a completed
            // cycle. For example, 15 minutes gives 15 * 60 * 1000 = 900000 ms.
            mainTimer = new System.Timers.Timer(mainDelayMinutes * 60 * 1000);
            mainTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.mainTimerElapsed);
            
            if (solritraHeartbeatTimer != null)
            {
                solritraHeartbeatTimer.Stop();
                solritraHeartbeatTimer.Close();
                solritraHeartbeatTimer = null;
            }
            solritraHeartbeatTimer = new System.Timers.Timer(heartbeatSeconds * 1000);
            solritraHeartbeatTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.solritraHeartbeatElapsed);

            return true;
        }

        /// <summary>
        /// Every call builds a new client from the stored credentials. Callers must pass it to
        /// releaseRestClient or call cleanup themselves.
        /// </summary>
        private SOLRITRARestClient newRestClient()
        {
            SOLRITRARestClient restClient = new SOLRITRARestClient();
            restClient.Initialize(this.solritraUrl, this.username, this.password, this.trollerName, this.maxDeleteSegment);
            return restClient;
        }

        private void releaseRestClient(SOLRITRARestClient restClient)
        {
            if (restClient != null)
            {
                restClient.cleanup();
            }
        }

        public String pluginError
        {
            get { return _pluginError; }
            set { _pluginError = value; }
        }

        public bool mainCycleInProgress
        {
            get { return _cycleInProgress; }
            set { _cycleInProgress = value; }
        }

        /// <summary>
        /// This is the server clock estimate, UTC shifted by the server-reported offset in
        /// milliseconds. It falls back to plain UTC with a warning when server info is missing.
        /// </summary>
        public DateTime solritraApplicationTime
        {
            get
            {
                if (solritraServerInfo != null)
                {
                    return DateTime.UtcNow.AddMilliseconds(solritraServerInfo.offset);
                }
                else
                {
                    log.Warn("ServerInfo is null. Check connection to SOLRITRA Server");
                    return DateTime.UtcNow;
                }
            }
        }

        public void startMainProcessingCycle()
        {
            // There are some schedule messages at SOLRITRA waiting to process. The following method solve this.
            ProcessMessages(true);
            startHeartbeatTimer();

            bool processStarted = MainCycleProcess();
            if (!processStarted)
            {
                /*
                 * The delay between processing cycles is needed because we
                 * want the processor to complete.  If we don't pause at least
                 * a little then we find that the calls to the SOLRITRA ResourceProfile
                 * mapping takes about X30 time and the client side caching doesn't
                 * get a chance to help out the performance.
                 */

                this.startMainTimer();
            }
        }

        public void startMainTimer()
        {
            // While a forced cycle runs, timer start/stop calls are ignored until
            // mainProcessorComplete clears the flag.
            if (!this._forcedProcess)
            {
                log.Debug("startMainTimer");
                mainTimer.Start();
            }
        }

        public void stopMainTimer()
        {
            if (!this._forcedProcess)
            {
                log.Debug("stopMainTimer");
                if (mainWorker != null)
                {
                    // Stopping the timer also flags any running main worker to abort.
                    mainWorker.abort = true;
                }
                if (mainTimer != null)
                {
                    mainTimer.Stop();
                }
            }
        }

        private void mainTimerElapsed(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            log.Debug("mainTimerElapsed at: " + e.SignalTime);
            /*
             * Main Cycle timer Elapsed.  This simply will make sure to stop the 
             * timer then create the MainProcess object and start it.
             * 
             * Even though the timer has been stopped there is no guarantee 
             * that the timer thread has stopped and we could get another tick!
             */
            stopMainTimer();

            // On success the timer stays stopped. mainProcessorComplete restarts it when the
            // worker finishes, so the delay runs between cycles rather than from cycle starts.
            bool processStarted = MainCycleProcess();
            if (!processStarted)
            {
                /*
                 * The delay between processing cycles is needed because we
                 * want the processor to complete.  If we don't pause at least
                 * a little then we find that the calls to the SOLRITRA ResourceProfile
                 * mapping takes about X30 time and the client side caching doesn't
                 * get a chance to help out the performance.
                 */
                startMainTimer();
            }
        }

        private void createMainWorker()
        {
            this.mainWorker = new SchedulerProcessor(this);
            bool smtpEnabled = false;
            if (solritraServerInfo != null)
            {
                smtpEnabled = solritraServerInfo.smtpEnabled;
            }
            this.mainWorker.initialize(this._activePlugin, this._profiles, this.expiryDate, smtpEnabled);
            this.mainWorker.cycleComplete += new SchedulerProcessor.ProcessingFinished(this.mainProcessorComplete);
        }

        /// <summary>
        /// The name is a prefix plus HHmmss of server time. For example, "MP" at 09:05:07 gives
        /// "MP090507".
        /// </summary>
        private String threadName(String text)
        {
            DateTime appTime = solritraApplicationTime;
            return string.Format("{0}{1:00}{2:00}{3:00}",text, appTime.Hour, appTime.Minute, appTime.Second);
        }

        private void startProcessingThread()
        {
            // Only one main thread runs at a time. If a thread is already running, the requests
            // queued meanwhile are picked up by that thread.
            if (this.mainWorkerThread == null)
            {
                this.mainWorkerThread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(this.mainWorker.processWork));

                this.mainWorkerThread.Name = threadName("MP");
                this.mainWorkerThread.Start();
            }
        }

        public bool MainCycleProcess()
        {
            bool processStarted = false;
            SOLRITRARestClient restClient = null;

            try
            {
                // WaitOne sits inside the try block, so a failure before acquiring would still
                // reach ReleaseMutex in finally.
                cycleMutex.WaitOne();

                INIFile iniFile = new INIFile(INIFile.configFile);
                bool windowsAuthentication = false;
                bool certAuthentication = false;
                bool.TryParse(iniFile.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, PluginConstants.CERTIFICATE_AUTHENTICATION, "false"), out certAuthentication);
                bool.TryParse(iniFile.GetValue(INIFile.PLUGIN_CONFIGURATION_SECTION, PluginConstants.WINDOWS_AUTHENTICATION, "false"), out windowsAuthentication);
                if ((windowsAuthentication == false && certAuthentication == false) || (windowsAuthentication == true && certAuthentication == false))
                    {
                    log.Info("<< Connecting to Exchange Server using user-password method. >>");
                }
                else if (certAuthentication == true && windowsAuthentication == false)
                {
                    log.Info("<< Connecting to Exchange Server using X509Certificate method. >>");
                }
              
                log.Debug("-----------------------------------------");
                log.Warn("MainCycle: start:     " + solritraApplicationTime);

                if (pluginName == null || pluginName == "")
                {
                    log.Error("MainCycle: No plugin selected");
                    // The early returns still pass through finally, which releases the mutex and
                    // client. The explicit release below means cleanup runs twice on that path.
                    return processStarted;
                }

                restClient = newRestClient();
                
                this.solritraServerInfo = restClient.getServerInfo();
                if (this.solritraServerInfo == null)
                {
                    log.Error("MainCycle: Unable to access SOLRITRA Server Info. Check connection to SOLRITRA Server at: " + restClient.SOLRITRAUrl);
                    this.releaseRestClient(restClient);
                    return processStarted;
                }

                Process currentProcess = Process.GetCurrentProcess();
                this.cycleStartMem = currentProcess.PrivateMemorySize64;
              
                log.Info("MainCycle: expiry:    " + this._expiryTime.Date);

                this.readResourceProfiles();

                /* if we can only be hit with 1 worker process then we 
                 * don't need to recreate the mainWorker object, otherwise
                 * recreate it */
                if (!this.requiresOneWorker)
                {
                    this.createMainWorker();
                }
                // The freshly read profiles replace those of a reused single worker.
                this.mainWorker.profiles = this._profiles;

                SchedulerRequest request;
                foreach (resourceProfile profile in this._profiles)
                {
                    // Only mapped profiles are queued, appended at the tail so ad-hoc requests
                    // added at the head run first.
                    if (profile.mapped)
                    {
                        request = new SchedulerRequest(profile, SchedulerOperation.MainTroll);
                        mainWorker.addRequest(request, false);
                    }
                }
                // The heartbeat uses this time to restart the main timer if no cycle has started
                // for over 30 minutes.
                this.lastTrollTime = DateTime.UtcNow;
                this.startProcessingThread();
                processStarted = true;
            }
            catch (Exception e)
            {
                log.Error("MainCycle: startup exception: " + e.Message);
            }
            finally
            {
                cycleMutex.ReleaseMutex();
                if (restClient != null)
                    restClient.cleanup();
            }
            return processStarted;
        }

        /// <summary>
        /// This is raised by the worker when a cycle ends and also called from
        /// AbortProcessingCycle. Clearing mainWorkerThread lets startProcessingThread start a new
        /// thread.
        /// </summary>
        public void mainProcessorComplete()
        {
            try
            {
                cycleMutex.WaitOne();

                if (!this.requiresOneWorker)
                {
                    this.mainWorker.cycleComplete -= new SchedulerProcessor.ProcessingFinished(this.mainProcessorComplete);
                    this.mainWorker = null;
                }
                this.mainWorkerThread = null;

                log.Warn("MainCycle: complete:  " + solritraApplicationTime);

                Process currentProcess = Process.GetCurrentProcess();

                // The first completion only records a baseline. Later cycles log the start and end
                // figures plus the deltas against the cycle start and against that baseline.
                if (this.initialMem != 0)
                {
                    /* this will only get written after the 2nd cycle, as the memory
                     * usage will raise substantially after the 1st cycle */
                    this.cycleEndMem = currentProcess.PrivateMemorySize64;

                    String memStats = String.Format("Memory: i:{0} cs:{1} ce:{2} cd:{3} id:{4}",
                        this.initialMem, this.cycleStartMem, this.cycleEndMem,
                        (this.cycleEndMem - this.cycleStartMem), (this.cycleEndMem - this.initialMem));
                    log.Debug(memStats);
                }
                else
                {
                    this.initialMem = currentProcess.PrivateMemorySize64;
                }
            }
            catch (Exception e)
            {
                log.Error("MainCycle: complete exception: " + e.Message);
            }
            finally
            {
                // _forcedProcess is cleared first, so the timer restarts after a forced cycle too.
                this._forcedProcess = false;
                startMainTimer();
                log.Debug("-----------------------------------------");
                cycleMutex.ReleaseMutex();
            }
        }

        public void startHeartbeatTimer()
        {
            log.Debug("startHeartbeatTimer");
            solritraHeartbeatTimer.Start();
        }

        public void stopHeartbeatTimer()
        {
            log.Debug("stopHeartbeatTimer");
            if (solritraHeartbeatTimer != null)
            {
                this.solritraHeartbeatTimer.Stop();
            }
        }

        /// <summary>
        /// Calculates the expiry date for a series of calendaring time
        /// e.g get the difference between current time and the reporting.cleanup.aging.days value
        /// Server Info.offset gives us the Java time offset, call the Add method to add the offset
        /// Then adds 1 day to the time before saving it
        /// </summary>
        /// <returns></returns>
        private bool calculateExpiryDate()
        {

            if (this.solritraServerInfo == null)
            {
                log.Warn ("ServerInfo is null, unable to calculate expiry date.  Check connection to SOLRITRA Server");
                return false;
            }

            /* determine the starting point in the SOLRITRA calendaring for
               their bookings and the RDV attempts */
            SOLRITRARestClient restClient = newRestClient();
            String theTerm = restClient.getApplicationSetting("reporting.cleanup.aging.days");
            this.releaseRestClient(restClient);
            log.Info("Days to keep Bookings: " + theTerm);
            // A non-numeric setting leaves 0, which the check below turns into 90.
            long.TryParse(theTerm, out this.reportAgingDays);
            if (this.reportAgingDays < 1)
            {
                this.reportAgingDays = 90;
            }
            // Expiry is the server time minus the aging days minus one extra day. For example, 90
            // days on day D gives D minus 91.
            long days = this.reportAgingDays * -1;
            this._expiryTime = DateTime.UtcNow.AddMilliseconds(solritraServerInfo.offset);
            this._expiryTime = this._expiryTime.AddDays(days);
            this._expiryTime = this._expiryTime.AddDays(-1);

            log.Info("Expiry date:           " + this._expiryTime.Date);
            return true;
        }

        public DateTime expiryDate
        {
            get { return this._expiryTime; }
        }

        /// <summary>
        /// Called by the solritraHeartbeatTimer.
        /// 
        /// If the heartbeat is successful we need to check the server
        /// to see if there isn't a message (start,abort,reset)
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void solritraHeartbeatElapsed(System.Object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped while the handler runs, so ticks cannot overlap during slow
            // REST calls. It is restarted at the end even after an exception, unless shutDown ran.
            solritraHeartbeatTimer.Stop();

            try
            {
                if (solritraServerInfo != null)
                {
                    // checking for change of day
                    if (this.initializeTime.Date != this.solritraApplicationTime.ToUniversalTime().Date)
                    {
                        log.Info("A date change has been detected. Setting new expiry date");
                        if (this.calculateExpiryDate())
                        {
                            this.initializeTime = this.solritraApplicationTime;
                        }
                    }

                    this.ProcessMessages(false);
                }
                else
                {
                    SOLRITRARestClient restClient = newRestClient();
                    solritraServerInfo = restClient.getServerInfo();
                    releaseRestClient(restClient);
                   
                    // Post-decrement compares the old value, so the log fires when the counter
                    // reaches 1 and then resets.
                    if (heartbeatPerMinuteCounter-- <= 1)
                    {
                        log.Info("*** solritraHeartbeat: periodic log (no server found).  HeartBeating every " + heartbeatSeconds + " seconds");
                        heartbeatPerMinuteCounter = 60/heartbeatSeconds;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Unexpected exception while processing hearbeat. " + ex.Message);
            }

            if (!this.mainCycleInProgress)
            {
                TimeSpan elapsedTime = DateTime.UtcNow.Subtract(this.lastTrollTime);
                // This is a watchdog: if no cycle has started for 30 minutes and none is marked in
                // progress, the main timer is started again.
                if (elapsedTime.TotalMinutes > 30)
                {
                    this.startMainTimer();
                }
            }

            // After shutDown has released the plugin the heartbeat stays stopped.
            if (this._activePlugin != null)
            {
                solritraHeartbeatTimer.Start();
            }
        }

        private int ProcessMessages(bool initialMessageProcess)
        {
            SOLRITRARestClient restClient = newRestClient();
            TrollerMessagesDto trollerMessageList = null;

            // On a fetch failure server info is refreshed; a null result makes the next heartbeat
            // take the reconnect branch. Returns -1 in that case.
            if (!restClient.getTrollerMessages(out trollerMessageList))
            {
                solritraServerInfo = restClient.getServerInfo();
                if (this.solritraServerInfo == null)
                {
                    log.Warn("Unable to get scheduler messages from SOLRITRA Server at: " + restClient.SOLRITRAUrl);
                }
                releaseRestClient(restClient);
                return -1;
            }

            releaseRestClient(restClient);
            return ProcessMessages(trollerMessageList, initialMessageProcess);
        }

        public int ProcessMessages(TrollerMessagesDto trollerMessageList, bool initialMessageProcess)
        {
            int messageCount = 0;
            if (heartbeatPerMinuteCounter-- <= 1)
            {
                log.Info("*** solritraHeartbeat: periodic log.  HeartBeating every " + heartbeatSeconds + " seconds");
                heartbeatPerMinuteCounter = 60 / heartbeatSeconds;
            }
            else if (trollerMessageList != null && trollerMessageList.Count > 0)
            {
                log.Info("*** solritraHeartbeat: found " + trollerMessageList.Count + " message(s)");
            }

            if (trollerMessageList != null && trollerMessageList.Count > 0)
            {
                // The list starts with a leading comma, so a length over 1 means at least one id
                // was added. The first character is removed before the delete call, leaving a
                // trailing comma, for example "12,15,".
                String deleteMessagesList = ",";
                String command;
                String message;
                SchedulerRequest request;
                BookingRequestDto theRequest;
                resourceProfile theProfile = null;

                /* handle each trollerMessage */
                
                readResourceProfiles();

                Queue pluginQueue = new Queue();

                foreach (TrollerMessageDto troll in trollerMessageList.items)
                {
                    command = troll.command.ToLower();
                    if (command == RESOURCE_MAPPED || command == RESOURCE_UNMAPPED)
                    {
                        // Map/unmap messages are skipped while a main cycle is in progress and are
                        // not deleted, so they are fetched again on a later heartbeat.
                        if (!this.mainCycleInProgress)
                        {
                            message = troll.message;
                            if (this._profiles.Count <= 0)
                            {
                                this.readResourceProfiles();
                            }
                            theProfile = this._profiles.findProfileByExternalId(message);
                            if (theProfile == null)
                            {
                                log.Error("Unable to find resource profile for id: " + message);
                                deleteMessagesList = deleteMessagesList + troll.id.ToString() + ",";
                            }
                            else
                            {
                                theProfile.mapped = (command == Scheduler.RESOURCE_MAPPED);
                                if (command == Scheduler.RESOURCE_UNMAPPED)
                                {
                                    log.DebugFormat("Resource Profile {0} unmapped.  Clearing location settings",theProfile.externalId);
                                    // DateTime(0) is the minimum value, so a later remap is
                                    // processed as never trolled.
                                    theProfile.lastTroll = new DateTime(0);
                                    theProfile.resetLocationSettings(this._activePlugin.Name);
                                }
                                this.writeResourceProfiles();
                                deleteMessagesList = deleteMessagesList + troll.id.ToString() + ",";
                                if (command == Scheduler.RESOURCE_MAPPED && !initialMessageProcess)
                                {
                                    if (mainWorker == null)
                                    {
                                        this.createMainWorker();
                                    }
                                    request = new SchedulerRequest(theProfile, SchedulerOperation.MainTroll);
                                    // A newly mapped profile goes to the head of the queue so it
                                    // is processed before the queued bulk work.
                                    this.mainWorker.addRequest(request, true);
                                    this.startProcessingThread();
                                }
                            }
                        }
                    }
                    else
                    {
                        // On the initial pass these messages are deleted without being processed.
                        if (!initialMessageProcess)
                        {
                            theRequest = XMLFileSerializer.XmlDeserializeFromString<BookingRequestDto>(troll.message);
                            request = null;
                            if (command == Scheduler.BOOKING_REQUEST)
                            {
                                // The profile may be null if the id is unknown; the request is
                                // still queued with it.
                                theProfile = _profiles.findProfileByProfileId(theRequest.resourceProfileId);
                                request = new SchedulerRequest(theRequest, theProfile);
                            }
                            else if (command == "abort")
                            {
                                this.AbortProcessingCycle();
                            }
                            /* if we have a valid request then process it immediately, unless the
                            * main cycle is in progress */
                            if (request != null)
                            {
                                pluginQueue.Enqueue(request);
                            }
                        }
                        /* put id on list to be deleted */
                        deleteMessagesList = deleteMessagesList + troll.id.ToString() + ",";
                    }// end if (else) mapped/unmapped
                }// foreach (TrollerMessageDto troll in trollerMessageList.items)

                /* Delete TrollerMessages */
                if (deleteMessagesList.Length > 1)
                {
                    SOLRITRARestClient restClient = newRestClient();
                    restClient.deleteTrollerMessages(deleteMessagesList.Substring(1));
                    releaseRestClient(restClient);
                }

                /* 
                 * Now handle any plugin requests picked up, we need to do
                 * this here as we know we don't have another instance of a plugin open.
                 * 
                 * If we need to only have 1 plugin, then use the mainWorker object
                 * to handle the priority processing (it's a hidden implementation detail)
                 */
                if (pluginQueue.Count > 0)
                {
                    if (!this.requiresOneWorker)
                    {
                        lock (adhocLock)
                        {
                            if (this.adhocWorker == null)
                            {
                                this.adhocWorker = new SchedulerProcessor(this);
                                bool smtpEnabled = false;
                                if (solritraServerInfo != null)
                                {
                                    smtpEnabled = solritraServerInfo.smtpEnabled;
                                }

                                this.adhocWorker.initialize(this.pluginName, this._profiles, this.expiryDate, smtpEnabled);
                                this.adhocWorker.cycleComplete += new SchedulerProcessor.ProcessingFinished(this.adhocProcessComplete);
                                this.adhocWorker.adhocRequestComplete += new SchedulerProcessor.AdhocRequestFinished(this.adhocRequestComplete);
                                // Requests are queued before the thread starts, so processAddExtendEnd
                                // sees them on its first read of the list.
                                while (pluginQueue.Count > 0)
                                {
                                    this.adhocWorker.addRequest((SchedulerRequest)pluginQueue.Dequeue(), true);
                                }

                                this.adhocWorkerThread = new System.Threading.Thread(
                                    new System.Threading.ThreadStart(this.adhocWorker.processAddExtendEnd));
                            
                                this.adhocWorkerThread.Name = threadName("AP");
                                this.adhocWorkerThread.Start();
                                log.Debug("Adhoc request processing: " + solritraApplicationTime);
                            }
                            else
                            {
                                /* adhoc queue is already started, just add the requests
                                * to the running worker */
                                log.Debug("Adhoc worker " + this.adhocWorkerThread.Name + " in progress. No need to start again. " + solritraApplicationTime);
                                while (pluginQueue.Count > 0)
                                {
                                    this.adhocWorker.addRequest((SchedulerRequest)pluginQueue.Dequeue(), true);
                                }
                            }
                        }
                    }
                    else
                    {
                        /* we know that only one thread can be around, if we are doing the
                         * main process then it will be designated higher priority however we
                         * will want to hit the database more quickly with a heartbeat 
                         * therefore just add to the main worker */
                        if (this.mainWorker != null)
                        {
                            this.mainWorker.profiles = this._profiles;
                            while (pluginQueue.Count > 0)
                            {
                                // In single-worker mode ad-hoc requests go to the tail, behind any
                                // queued cycle work.
                                this.mainWorker.addRequest((SchedulerRequest)pluginQueue.Dequeue(), false);
                            }
                            this.startProcessingThread();
                        }
                        else
                        {
                            log.Error("Running one plugin instance but it does not appear to be up!!");
                        }
                    }
                }

                pluginQueue.Clear();
                pluginQueue = null;
                messageCount = trollerMessageList.Count;
            }

            return messageCount;
        }

        /// <summary>
        /// This is raised by the ad-hoc worker when it finishes. Nulling the fields lets the next
        /// booking message start a new ad-hoc thread.
        /// </summary>
        public void adhocProcessComplete()
        {
            lock (adhocLock)
            {
                // shutDown has already stopped and released the worker.
                if (this.adhocWorker == null)
                {
                    return;
                }
                // Requests that the heartbeat added after the worker's last read run in a new
                // thread of the same worker.
                if (this.adhocWorker.requestCount > 0)
                {
                    this.adhocWorkerThread = new System.Threading.Thread(
                        new System.Threading.ThreadStart(this.adhocWorker.processAddExtendEnd));
                    this.adhocWorkerThread.Name = threadName("AP");
                    this.adhocWorkerThread.Start();
                    return;
                }
                log.Info("AdhocProcess: complete: " + solritraApplicationTime);
                this.adhocWorker.cleanup();
                this.adhocWorker = null;
                this.adhocWorkerThread = null;
            }
        }

        /// <summary>
        /// Each finished ad-hoc request is passed to the main worker at the head of the queue, so
        /// its profile is trolled next.
        /// </summary>
        public void adhocRequestComplete(SchedulerRequest request)
        {
            /* determine if we have an existing mainworker to handle this trolling request */
            if (this.mainWorker == null)
            {
                this.createMainWorker();
            }
            this.mainWorker.addRequest(request, true);
            this.startProcessingThread();
                
        }

        public bool readResourceProfiles()
        {
            bool readResult = false;
            try
            {
                // On failure the previous _profiles is kept unchanged.
                this._profiles = XMLFileSerializer.DeserializeFromXML<resourceProfiles>(resourceProfiles.resourceProfileDataFile);
                readResult = true;
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
            return readResult;
        }

        public bool updateProfileTrollTime(long profileId, DateTime trollStart)
        {
            // Only the in-memory profile is changed; writeResourceProfiles persists it.
            resourceProfile profile = this._profiles.findProfileByProfileId(profileId);
            if (profile == null)
            {
                return false;
            }
            profile.lastTroll = trollStart;
            return true;
        }

        public bool writeResourceProfiles()
        {
            bool writeResult = false;
            try
            {
                profileMutex.WaitOne();
                XMLFileSerializer.SerializeToXML<resourceProfiles>(this._profiles, 
                    resourceProfiles.resourceProfileDataFile);
                writeResult = true;
            }
            catch (Exception e)
            {
                log.Error(e.Message);
            }
            finally
            {
                profileMutex.ReleaseMutex();
            }
            return writeResult;
        }

        public void PerformProcessingCycle()
        {
            // The flag makes startMainTimer and stopMainTimer do nothing until the cycle
            // completes. If the cycle fails to start, it is cleared at once.
            this._forcedProcess = true;
            if (!this.MainCycleProcess())
            {
                this._forcedProcess = false;
            }
        }

        public void AbortProcessingCycle()
        {
            log.Warn ("Current troll process being aborted");
            if (this.mainWorkerThread != null)
            {
                if (this.mainWorker != null)
                {
                    this.mainWorker.abort = true;
                }
                this.mainWorkerThread.Abort();
            }
            // Completion is run directly to release the thread slot and restart the timer. The
            // aborted worker may still raise cycleComplete as well.
            this.mainProcessorComplete();
        }
    }

}
