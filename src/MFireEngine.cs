/*
 * Drives a simulation of a network of airways, junctions, fans and fires on a thread of its own. A
 * caller loads a file, which is parsed into two configurations, queues timed events, and starts a
 * run. The run turns real elapsed time into simulated minutes, feeds each due event to the first
 * configuration and calls its solver at each configured increment. Pending events sit in one list
 * sorted by timestamp: callers insert under a lock, the engine thread removes them as time reaches
 * them, and periodic ones go back in at their next time. Events from the public Add methods are
 * also kept in per-type lists so that reloads and saves replay them. When a fixed-span run
 * completes, the second configuration is swapped in for a further phase; listeners hear of state,
 * tick, queue and model changes through C# events raised on whichever thread caused them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace MELVANIA
{
    /// <summary>
    /// This is the main C# integration into the MFireEngine. It uses event processing and threading to
    /// provide integration with other code.
    /// </summary>
    /// <seealso cref="IDisposable" />
    public class MFireEngine : IDisposable
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="MFireEngine"/> class.
        /// </summary>
        public MFireEngine()
        {
            // Input units start as Imperial and are passed to every LoadMFire call. A successful
            // LoadConfig(string) replaces them with the units the file reports, so SetInputUnits
            // affects only the next load or reload.
            m_InputUnits = EngineeringUnits.Imperial;

            // Event driven vars
            m_CurrentState = EngineState.STOPPED;
            // DoMFire multiplies each real millisecond gap by this scale and caps the step at 1000
            // simulated ms. At 10000, a 5 ms real gap already gives 50000, which is capped to one
            // simulated second per loop pass.
            m_EngineScale = 10000; // 10,000 times faster than the real-world.
            // Set by DataReport events in ProcessCurrentEvents and cleared only after DoMFire has
            // sent a report at an exchange, so several DataReport events between two exchanges
            // produce one report.
            m_DataReportPending = false;

            // Events
            m_PendingEvents = new List<MELVANIA.Events.SimulationEvent>();
            // Collects the events that fell to the default branch of ProcessCurrentEvents. DoMFire
            // later hands this list to the second configuration as its queue, and BuildEventQueue
            // empties it.
            m_ProcessedLegacyEvents = new List<MELVANIA.Events.SimulationEvent>();

            // Events added by user.
            m_UserAddedAirwayNormalEvents = new List<Events.AirwayEvents.AirwayNormalEvent>();
            m_UserAddedFanEvents = new List<Events.AirwayEvents.FanEvent>();
            m_UserAddedFireSourceEvents = new List<Events.AirwayEvents.FireSourceEvent>();
            m_UserAddedClearFireEvents = new List<Events.AirwayEvents.ClearFireEvent>();
            m_UserAddedChangeTimeIncrementEvents = new List<Events.SettingEvents.ChangeTimeIncrementEvent>();
            m_UserAddedChangeOutputTimeIntervalEvents = new List<Events.SettingEvents.ChangeOutputTimeIntervalEvent>();
            m_UserAddedShowDetailedJunctionOutputEvents = new List<Events.SettingEvents.ShowDetailedJunctionOutputEvent>();
            m_UserAddedChangeParameterEvents = new List<Events.SettingEvents.ChangeParameterEvent>();
            // In the code shown, this list receives only the model-query events created by
            // AddModelQueryEvent.
            m_UserAddedSimulationEvents = new List<Events.SimulationEvent>();

            // Continuous mode setting
            m_ContinuousMode = false;
        }
        #endregion

        #region Public API

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <returns></returns>
        public CLogger GetLogger()
        {
            return CLogger.Instance();
        }

        /// <summary>
        /// Gets the output.
        /// </summary>
        /// <returns></returns>
        public COutput GetOutput()
        {
            return COutput.Instance();
        }

        /// <summary>
        /// Sets the delay.
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        public void SetDelay(double seconds)
        {
            // The old and new scale are logged before the field changes. DoMFire reads the field
            // on its next pass, so a running simulation speeds up or slows down at once unless a
            // resume is pending, which overrides the scale.
            CLogger.LogMsg(LogSeverityLevel.INFO,
                "Engine scale changed from " + m_EngineScale + " times to " + seconds + " times");
            m_EngineScale = seconds;
        }

        /// <summary>
        /// Adds the <see cref="SimulationEvent"/> to the queue.
        /// </summary>
        /// <param name="e">The e.</param>
        public void AddEvent(MELVANIA.Events.SimulationEvent e)
        {

            // In continuous mode there is no end time, so any timestamp is accepted. Otherwise an
            // event after m_Config.TimeSpan is rejected, which means a configuration must be
            // loaded before anything is queued.
            if (!m_ContinuousMode)
            {
                if (e.TS > m_Config.TimeSpan)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Event timestamp is past the end of the simulation.");
                    // The event is not queued and listeners are not notified. An Add* helper that
                    // called here has already stored the event in the configuration's lists and in
                    // its user-added list.
                    return;
                }
            }

            // The engine thread takes events from the queue while callers add them.
            lock (m_EventQueueLock)
            {
                // Queue is empty
                if (m_PendingEvents.Count == 0)
                {
                    m_PendingEvents.Add(e);
                }
                // Queue is not empty
                else
                {
                    // Insertion sort by TS: the new event goes before the first event with a
                    // strictly later timestamp, so events with equal timestamps keep their arrival
                    // order. Example: with queue TS [0, 5, 5, 10], a new event at 5 lands at index
                    // 3, after both 5s and before the 10.
                    bool inserted = false;
                    for (int i = 0; i < m_PendingEvents.Count; i++)
                    {
                        if (m_PendingEvents[i].TS > e.TS)
                        {
                            m_PendingEvents.Insert(i, e);
                            inserted = true;
                            break;
                        }
                    }

                    // Found no event with later timestamp already in the queue, just add to end
                    if (!inserted)
                    {
                        // Reached when no queued event is later, which includes a new event equal
                        // to the last timestamp. The scan before it is linear in the queue length.
                        m_PendingEvents.Add(e);
                    }
                }
            }

            // Logged outside the lock. The cast only turns the integer EventType into a name for
            // the message.
            CLogger.LogMsg(LogSeverityLevel.DEBUG,
                ((MELVANIA.Events.EventType)e.EventType) + " event added (TS=" + e.TS.ToString("F3") + " min)");

            // Copying the delegate to a local keeps a handler removed between the null test and
            // the call from causing a null call. Handlers run on the calling thread, which is the
            // engine thread when a periodic event is re-queued.
            EngineEventQueueChangedHandler evt = OnEngineEventQueueChanged;
            if (evt != null)
            {
                evt();
            }
        }

        /// <summary>
        /// Gets the event queue.
        /// </summary>
        /// <returns></returns>
        public List<MELVANIA.Events.SimulationEvent> GetEventQueue()
        {
            // Returns the engine's own list, not a copy. Anything the engine thread changes shows
            // up in it, and anything the caller changes alters the run.
            return m_PendingEvents;
        }

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <returns></returns>
        public double GetTime()
        {
            // Simulated minutes since the run began, as computed by DoMFire. It is zero after a
            // successful LoadConfig(string) or SaveConfig, and SaveConfig treats any non-zero
            // value as a sign that a run has advanced.
            return m_CurrentTime;
        }

        /// <summary>
        /// Gets the state of the engine.
        /// </summary>
        /// <returns></returns>
        public EngineState GetEngineState()
        {
            // Read without m_StateLock. The engine thread moves to PAUSED, COMPLETED or
            // FATAL_ERROR on its own, so the value can change right after it is returned.
            return m_CurrentState;
        }

        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="config1A">The configuration1A.</param>
        /// <param name="config1B">The configuration1B.</param>
        /// <returns></returns>
        public bool LoadConfig(MFireConfig config1A, MFireConfig config1B)
        {
            bool bRetVal = false;

            // Only a STOPPED engine accepts a configuration; RUNNING, PAUSED, COMPLETED and
            // FATAL_ERROR all refuse it. Within this class only EndSimulation or the end of a
            // completed DoMFire sets STOPPED.
            if (m_CurrentState == EngineState.STOPPED)
            {
                // Only config1A's flags are checked. config1B is taken over alongside it without
                // any check of its own.
                if (config1A.LegacyFormatLoadSuccessful == true && config1A.ValidationSuccessful == true)
                {

                    // On success the engine keeps both objects, so the caller must not dispose or
                    // reuse them afterwards.
                    m_Config = config1A;
                    m_Config1B = config1B;

                    // Assemble configuration's events into the single event queue for this engine.
                    BuildEventQueue();

                    bRetVal = true;
                    return bRetVal;
                }
                else if (config1A.ValidationSuccessful == false)
                {
                    // Validation is tested before the format flag, so a configuration that fails
                    // both checks logs only the validation message.
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Configuration validation failed.");
                }
                else if (config1A.LegacyFormatLoadSuccessful == false)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Legacy configuration format is invalid.");
                }
            }
            else
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Engine is running. Please end current simulation.");
            }

            // Release the given configurations, since they were not taken over.
            if (config1A != null)
            {
                // Every path that does not return true reaches this point, so a rejected
                // configuration is disposed here. The caller must not use either object after a
                // false result.
                config1A.Dispose();
            }

            if (config1B != null)
            {
                config1B.Dispose();
            }

            return bRetVal;
        }

        /// <summary>
        /// Loads the configuration.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public bool LoadConfig(string filename)
        {
            bool bRetVal = false;
            MFireConfig config1A;
            MFireConfig config1B;
            EngineeringUnits inputUnits = EngineeringUnits.Imperial;

            // The file is parsed twice. config1A drives the timed run, and config1B is swapped in
            // by DoMFire after a completed run, so the second phase starts from a fresh parse
            // rather than from state the first phase has changed.
            config1A = MFireConfig.LoadMFire(filename, m_InputUnits, ref inputUnits);
            // Both calls write the units the file reports into inputUnits. The value from the
            // second call is the one kept.
            config1B = MFireConfig.LoadMFire(filename, m_InputUnits, ref inputUnits);

            // If either parse returns null, nothing else changes, including the user-added event
            // lists.
            if (config1A != null && config1B != null)
            {
                // Delete backup events if a new configuration is loaded
                if (m_ConfigFile != filename)
                {
                    // Switching to a different file forgets user-added events. Reloading the same
                    // file keeps them, so BuildEventQueue, called through LoadConfig, puts them
                    // into the new queue. The lists are cleared before LoadConfig is tried, so a
                    // failed load of a different file still loses them.
                    m_UserAddedAirwayNormalEvents.Clear();
                    m_UserAddedFanEvents.Clear();
                    m_UserAddedFireSourceEvents.Clear();
                    m_UserAddedClearFireEvents.Clear();
                    m_UserAddedChangeTimeIncrementEvents.Clear();
                    m_UserAddedChangeOutputTimeIntervalEvents.Clear();
                    m_UserAddedShowDetailedJunctionOutputEvents.Clear();
                    m_UserAddedChangeParameterEvents.Clear();
                    m_UserAddedSimulationEvents.Clear();
                }

                if (LoadConfig(config1A, config1B))
                {
                    // Units, file name, published snapshot and clock change only after LoadConfig
                    // has accepted the configuration.
                    m_InputUnits = inputUnits;
                    m_ConfigFile = filename;
                    // Listeners receive the freshly loaded model before any run starts.
                    // GetSimulationSnapshot reads the m_Config that was just installed.
                    Dictionary<string, Object> networkModel = GetSimulationSnapshot();
                    EngineModelPublishedHandler evt = OnEngineModelPublished;
                    if (evt != null)
                    {
                        evt(networkModel);
                    }
                    // Resets the clock that SaveConfig and GetTime read. DoMFire overwrites it as
                    // simulated time advances.
                    m_CurrentTime = 0;
                    bRetVal = true;
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <returns></returns>
        public MFireConfig GetConfig()
        {
            // Returns the live configuration. During a run the engine thread is changing it, and
            // after a completed run it is the second configuration that DoMFire swapped in.
            return m_Config;
        }

        /// <summary>
        /// Saves the configuration.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public bool SaveConfig(string filename)
        {
            bool retval = false;
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Configuration not loaded. Please load config.");
                return retval;
            }

            // A zero time means no run has advanced since the last load or save, so m_Config still
            // holds its file's contents plus the events the Add methods appended, and it is saved
            // as it is. Otherwise the run has changed m_Config, so the base file is reloaded and
            // the user events are put back before saving.
            if (m_CurrentTime != 0)
            {
                // The reload replaces the running configuration, so a run that has not stopped
                // (a paused one, say) is saved once it has ended.
                if (m_CurrentState != EngineState.STOPPED)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Engine is running. Please end current simulation.");
                    return retval;
                }

                // Reload original file and configurations
                MFireConfig configFile1A;
                MFireConfig configFile1B;
                EngineeringUnits inputUnits = EngineeringUnits.Imperial;
                // Reloading goes through LoadConfig, which replaces m_Config and m_Config1B and
                // rebuilds the pending queue from the fresh file and the user-added lists.
                configFile1A = MFireConfig.LoadMFire(m_ConfigFile, m_InputUnits, ref inputUnits);
                configFile1B = MFireConfig.LoadMFire(m_ConfigFile, m_InputUnits, ref inputUnits);
                if (configFile1A != null && configFile1B != null)
                {
                    // If the reload fails, m_Config is still the configuration the run used, and
                    // the steps below act on it.
                    if (LoadConfig(configFile1A, configFile1B))
                    {
                        m_InputUnits = inputUnits;
                    }
                }

                // The reloaded file lacks events added since it was last saved. Each user-added
                // list is therefore appended to the matching list in the configuration, which is
                // what puts those events into the saved file.
                foreach (Events.AirwayEvents.AirwayNormalEvent evt in m_UserAddedAirwayNormalEvents)
                {
                    m_Config.AirwayNormalEvents.Add(evt);
                }

                foreach (Events.AirwayEvents.FanEvent evt in m_UserAddedFanEvents)
                {
                    m_Config.FanEvents.Add(evt);
                }

                foreach (Events.AirwayEvents.FireSourceEvent evt in m_UserAddedFireSourceEvents)
                {
                    m_Config.FireSourceEvents.Add(evt);
                }

                foreach (Events.AirwayEvents.ClearFireEvent evt in m_UserAddedClearFireEvents)
                {
                    m_Config.ClearFireEvents.Add(evt);
                }

                foreach (Events.SettingEvents.ChangeTimeIncrementEvent evt in m_UserAddedChangeTimeIncrementEvents)
                {
                    m_Config.ChangeTimeIncrementEvents.Add(evt);
                }

                foreach (Events.SettingEvents.ChangeOutputTimeIntervalEvent evt in m_UserAddedChangeOutputTimeIntervalEvents)
                {
                    m_Config.ChangeOutputTimeIntervalEvents.Add(evt);
                }

                foreach (Events.SettingEvents.ShowDetailedJunctionOutputEvent evt in m_UserAddedShowDetailedJunctionOutputEvents)
                {
                    m_Config.ShowDetailedJunctionOutputEvents.Add(evt);
                }

                foreach (Events.SettingEvents.ChangeParameterEvent evt in m_UserAddedChangeParameterEvents)
                {
                    m_Config.ChangeParameterEvents.Add(evt);
                }

                // A run that reached its fixed time span has nothing left to resume, so every
                // SimulationResume event is dropped. Otherwise the saved file records where the
                // run stood: old Pause and Continue events are removed, and a Pause and a
                // SimulationResume at the current time are added. Example: a save at 12.5 min of a
                // 60 min span stores both events at 12.5.
                if (m_CurrentTime >= m_Config.TimeSpan && !m_ContinuousMode)
                {
                    // Remove "simulation resume" events if a new time span < current simulation time is set.
                    for (int j = 0; j < m_Config.SimulationEvents.Count; j++)
                    {
                        if (m_Config.SimulationEvents[j].EventType == (int)MELVANIA.Events.EventType.SimulationResume)
                        {
                            m_Config.SimulationEvents.Remove(m_Config.SimulationEvents[j]);
                            // Stepping j back after Remove keeps the element that slid into slot j
                            // from being skipped. The same pattern is used in the loops below and
                            // in AddSimulationResumeEvent.
                            j--;
                        }
                    }
                }
                else
                {
                    // Remove and re-add "pause" and "continue" events
                    for (int j = 0; j < m_Config.SimulationEvents.Count; j++)
                    {
                        if (m_Config.SimulationEvents[j].EventType == (int)MELVANIA.Events.EventType.Pause ||
                            m_Config.SimulationEvents[j].EventType == (int)MELVANIA.Events.EventType.Continue)
                        {
                            m_Config.SimulationEvents.Remove(m_Config.SimulationEvents[j]);
                            j--;
                        }
                    }
                    // AddPauseEvent also queues the Pause in m_PendingEvents.
                    // AddSimulationResumeEvent only records its event in the configuration,
                    // replacing any earlier SimulationResume.
                    AddPauseEvent(m_CurrentTime);
                    AddSimulationResumeEvent(m_CurrentTime);
                }
            }

            // Saves whichever configuration is current at this point: the reloaded one, or the
            // run's own if the reload failed.
            retval = m_Config.Save(filename);
            if (retval == true)
            {
                // After a successful save, the new file becomes the base for later reloads and for
                // ConfigChanged. Because the file now contains the user events, the tracking lists
                // are emptied and the clock is reset. If the save fails, all of this stays as it
                // was.
                m_ConfigFile = filename;
                m_CurrentTime = 0;

                m_UserAddedAirwayNormalEvents.Clear();
                m_UserAddedFanEvents.Clear();
                m_UserAddedFireSourceEvents.Clear();
                m_UserAddedClearFireEvents.Clear();
                m_UserAddedChangeTimeIncrementEvents.Clear();
                m_UserAddedChangeOutputTimeIntervalEvents.Clear();
                m_UserAddedShowDetailedJunctionOutputEvents.Clear();
                m_UserAddedChangeParameterEvents.Clear();
                m_UserAddedSimulationEvents.Clear();
            }

            return retval;
        }


        /// <summary>
        /// Determines whether [has base file changed].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [has base file changed]; otherwise, <c>false</c>.
        /// </returns>
        public bool ConfigChanged()
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Configuration not loaded. Please load config.");
                return false;
            }

            EngineeringUnits inputUnits = EngineeringUnits.Imperial;
            // Reloads the base file and compares the text that Save produces for it with the text
            // for the current configuration. Any difference in saved content, such as user-added
            // events or state the run has changed, counts as a change.
            MFireConfig configFile = MFireConfig.LoadMFire(m_ConfigFile, m_InputUnits, ref inputUnits);

            // An original that can't be reloaded leaves its text empty, so it counts as changed.
            string tempFile = Path.GetTempFileName();
            configFile?.Save(tempFile);
            // GetTempFileName creates each temporary file, and the file is deleted right after it
            // is read. The output format of Save is the only basis of the comparison.
            string savedOutput = System.IO.File.ReadAllText(tempFile);
            System.IO.File.Delete(tempFile);

            if (configFile != null)
            {
                configFile.Dispose();
            }

            string tempFile2 = Path.GetTempFileName();
            m_Config.Save(tempFile2);
            string currentOutput = System.IO.File.ReadAllText(tempFile2);
            System.IO.File.Delete(tempFile2);

            // Ordinal string comparison: even a difference in whitespace or number formatting
            // between the two saved texts returns true.
            return (savedOutput.Equals(currentOutput) == false);
        }

        /// <summary>
        /// Runs the simulation.
        /// </summary>
        public void RunSimulation()
        {
            // The only guards are a loaded configuration and the absence of a live engine thread.
            // The engine state itself is not checked.
            if (m_Config != null)
            {
                // Thread exists, but isn't shut down properly
                if (m_EngineThread != null && m_EngineThread.IsAlive == true)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Engine thread already created.");
                    return;
                }

                CLogger.LogMsg(LogSeverityLevel.INFO, "Run simulation");
                // RUNNING is set before the thread starts, so DoMFire's loop condition already
                // holds and its first pass advances time. Listeners receive this change on the
                // caller's thread.
                ChangeState(EngineState.RUNNING);

                // Create engine's thread
                m_EngineThread = new Thread(new ThreadStart(DoMFire));
                // A foreground thread keeps the process alive until DoMFire returns. Its priority
                // is raised above normal.
                m_EngineThread.IsBackground = false;
                m_EngineThread.Priority = ThreadPriority.AboveNormal;
                m_EngineThread.Start();
            }
            else
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "No config loaded");
            }
        }

        /// <summary>
        /// Ends the simulation.
        /// </summary>
        public void EndSimulation()
        {
            CLogger.LogMsg(LogSeverityLevel.WARNING, "End simulation");
            // Setting STOPPED under m_StateLock makes it atomic with DoMFire's completion check,
            // so the engine thread cannot overwrite it with COMPLETED. On seeing STOPPED, DoMFire
            // leaves its loop and skips the second phase.
            lock (m_StateLock)
            {
                ChangeState(EngineState.STOPPED);
            }

            // Kill thread.
            if (m_EngineThread != null && m_EngineThread.IsAlive == true)
            {
                // Wait until thread dies completely before deleting it
                if (m_EngineThread.IsAlive == true)
                {
                    // Polls every 100 ms until the thread ends. A handler running on the engine
                    // thread that called this method would be waiting for its own thread to exit.
                    do
                    {
                        CLogger.LogMsg(LogSeverityLevel.DEBUG, "Waiting for engine thread to exit...");
                        Thread.Sleep(100);

                    } while (m_EngineThread.IsAlive == true);
                }
                m_EngineThread = null;
            }
            CLogger.LogMsg(LogSeverityLevel.DEBUG, "Engine thread exited Successfully.");

            // Clear the pending events and notify listeners
            m_PendingEvents.Clear();
            // The queue is cleared only once the engine thread is gone, so no removal by that
            // thread can overlap it. Listeners then see an empty queue.
            EngineEventQueueChangedHandler evt = OnEngineEventQueueChanged;
            if (evt != null)
            {
                evt();
            }
        }

        /// <summary>
        /// Gets the solutions from the simulation
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, Object> GetSimulationSnapshot()
        {
            // Builds a nested dictionary of the current configuration: scalar settings at the top
            // level, then one sub-dictionary per airway, junction, fire, fan and mesh, each
            // converted by MFireUtil.ToDictionary. Event lists are left out. It reads m_Config
            // directly, so a configuration must be loaded.
            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            // Add in all the root level tags of MFireConfig except for Events
            dict.Add("ReferenceTemperature", m_Config.ReferenceTemperature);
            dict.Add("ReferenceDensity", m_Config.ReferenceDensity);
            dict.Add("StartJunctionTemperature", m_Config.StartJunctionTemperature);
            dict.Add("FumeCriteria", m_Config.FumeCriteria);
            dict.Add("CH4Criteria", m_Config.CH4Criteria);
            dict.Add("TemperatureCriteria", m_Config.TemperatureCriteria);
            dict.Add("PressureDropWarningLimit", m_Config.PressureDropWarningLimit);
            dict.Add("TemperatureLimit", m_Config.TemperatureLimit);
            dict.Add("FumeWarningLimit", m_Config.FumeWarningLimit);
            dict.Add("CH4WarningLimit", m_Config.CH4WarningLimit);
            dict.Add("AveragePerimiter", m_Config.AveragePerimiter);
            dict.Add("AverageCrossSection", m_Config.AverageCrossSection);
            dict.Add("AverageDiffusivity", m_Config.AverageDiffusivity);
            dict.Add("AverageConductivity", m_Config.AverageConductivity);
            dict.Add("AverageFrictionFactor", m_Config.AverageFrictionFactor);

            // Get Airway data
            Dictionary<string, Object> airways = new Dictionary<string, Object>();
            int i;
            for (i = 0; i < m_Config.Airways.Count; i++)
            {
                Airway airway = m_Config.Airways[i];
                int airwayNo = airway.Number;
                // Keys are built from airway numbers, so each number must be unique here, because
                // Dictionary.Add throws on a repeated key.
                airways.Add("Airway_" + airwayNo, MFireUtil.ToDictionary("", airway));
            }
            dict.Add("Airways", airways);

            // Get Junction data
            Dictionary<string, Object> junctions = new Dictionary<string, Object>();
            for (i = 0; i < m_Config.Junctions.Count; i++)
            {
                Junction junction = m_Config.Junctions[i];
                int junctionNo = junction.Number;
                junctions.Add("Junction_" + junctionNo, MFireUtil.ToDictionary("", junction));
            }
            dict.Add("Junctions", junctions);


            // Get Fire data
            Dictionary<string, Object> fires = new Dictionary<string, Object>();
            for (i = 0; i < m_Config.Fires.Count; i++)
            {
                MELVANIA.Fire fire = m_Config.Fires[i];
                int airwayNo = fire.AirwayNo;
                // Fires are keyed by the airway they sit in, so two fires in one airway would make
                // Add throw.
                fires.Add("Fire_" + airwayNo, MFireUtil.ToDictionary("", fire));
            }
            dict.Add("Fires", fires);

            // Get Fan data
            Dictionary<string, Object> fans = new Dictionary<string, Object>();
            for (i = 0; i < m_Config.Fans.Count; i++)
            {
                MELVANIA.Fan fan = m_Config.Fans[i];
                int airwayNo = fan.AirwayNo;
                // Fans are likewise keyed by airway number, with the same uniqueness rule.
                fans.Add("Fan_" + airwayNo, MFireUtil.ToDictionary("", fan));
            }
            dict.Add("Fans", fans);

            // Get Mesh Data
            Dictionary<string, Object> meshes = new Dictionary<string, Object>();
            for (i = 0; i < m_Config.Meshes.Count; i++)
            {
                MELVANIA.Mesh mesh = m_Config.Meshes[i];
                // Meshes are keyed by their 1-based position in the list rather than by any number
                // field; for example, the third mesh becomes Mesh_3.
                int meshNo = i + 1;

                meshes.Add("Mesh_" + meshNo, MFireUtil.ToDictionary("", mesh));
            }
            dict.Add("Meshes", meshes);

            // Built on the calling thread, which is the engine thread when a Pause or
            // QuerySimulationModel event triggers it.
            return dict;
        }

        /// <summary>
        /// Gets all Airway Numbers
        /// </summary>
        /// <returns></returns>
        public List<int> GetAirwayNumbers()
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                // Returns null rather than an empty list when no configuration is loaded, so
                // callers must tell the two cases apart.
                return null;
            }

            int i = 0;
            List<int> airwayNumbers = new List<int>();
            for (i = 0; i < m_Config.Airways.Count; i++)
            {
                // Numbers come out in configuration order, not sorted.
                airwayNumbers.Add(m_Config.Airways[i].Number);
            }

            return airwayNumbers;
        }

        /// <summary>
        /// Gets the fan air flow data.
        /// </summary>
        /// <param name="airwayNo">The airway number.</param>
        /// <returns></returns>
        public List<double> GetFanAirFlowData(int airwayNo)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return null;
            }

            int i = 0, j = 0;
            List<double> flows = new List<double>();
            flows.Clear();
            for (i = 0; i < m_Config.Fans.Count; i++)
            {
                // Only the first five fans in the configuration are searched. A fan at list
                // position six or later is never matched and gives an empty result.
                if (i >= 5)
                {
                    break;
                }

                // The first matching fan wins. Its AirFlowData values are copied one by one into a
                // new list, so changing the returned list does not touch the fan.
                if (m_Config.Fans[i].AirwayNo == airwayNo)
                {
                    for (j = 0; j < m_Config.Fans[i].AirFlowData.Length; j++)
                    {
                        flows.Add(m_Config.Fans[i].AirFlowData[j]);
                    }
                    break;
                }
            }

            // Empty when none of the searched fans sits in the given airway.
            return flows;
        }

        /// <summary>
        /// Gets the fan pressure data.
        /// </summary>
        /// <param name="airwayNo">The airway number.</param>
        /// <returns></returns>
        public List<double> GetFanPressureData(int airwayNo)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return null;
            }

            int i = 0, j = 0;
            List<double> pressures = new List<double>();
            pressures.Clear();
            for (i = 0; i < m_Config.Fans.Count; i++)
            {
                if (i >= 5)
                {
                    break;
                }

                // Same search as GetFanAirFlowData, so for a given airway both methods read the
                // same fan's arrays.
                if (m_Config.Fans[i].AirwayNo == airwayNo)
                {
                    for (j = 0; j < m_Config.Fans[i].PressureData.Length; j++)
                    {
                        pressures.Add(m_Config.Fans[i].PressureData[j]);
                    }
                    break;
                }
            }

            return pressures;
        }

        /// <summary>
        /// Gets all Junction Numbers
        /// </summary>
        /// <returns></returns>
        public List<Int32> GetJunctionNumbers()
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return null;
            }

            int i = 0;
            List<int> junctionNumbers = new List<int>();

            for (i = 0; i < m_Config.Junctions.Count; i++)
            {
                // Numbers come out in configuration order, like GetAirwayNumbers.
                junctionNumbers.Add(m_Config.Junctions[i].Number);
            }

            return junctionNumbers;
        }

        /// <summary>
        /// Adds an Airway Normal Event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="airwayNumber"></param>
        /// <param name="standardResistance"></param>
        public void AddAirwayNormalEvent(double timestamp, int airwayNumber, double standardResistance)
        {
            // Each Add*Event method follows the same order. It checks for a configuration and
            // builds the typed event, then appends it to the configuration's matching list so that
            // Save writes it. It records the event in a user-added list so reloads and saves
            // replay it, and finally queues it. The first two stores happen even if AddEvent then
            // drops the event for lying past the time span.
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.AirwayEvents.AirwayNormalEvent newEvent = new MELVANIA.Events.AirwayEvents.AirwayNormalEvent();
            // This type code is not one of ProcessCurrentEvents' named cases, so the event goes to
            // the configuration's ProcessLegacyEvent and is remembered for the second phase.
            newEvent.EventType = (int)MELVANIA.Events.EventType.ChangeAirwayResistance;
            newEvent.TS = timestamp;
            newEvent.AirwayNo = airwayNumber;
            newEvent.StandardResistance = standardResistance;
            m_Config.AirwayNormalEvents.Add(newEvent);
            m_UserAddedAirwayNormalEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a fan event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="airwayNumber"></param>
        /// <param name="airFlowData"></param>
        /// <param name="pressureData"></param>
        public void AddFanEvent(double timestamp, int airwayNumber, List<double> airFlowData, List<double> pressureData)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.AirwayEvents.FanEvent newEvent = new MELVANIA.Events.AirwayEvents.FanEvent();
            newEvent.EventType = (int)MELVANIA.Events.EventType.EditFan;
            newEvent.TS = timestamp;
            newEvent.AirwayNo = airwayNumber;
            // Flow and pressure values are paired by index, and the loop stops at the shorter
            // list. For example, four flows and three pressures give three points, and the fourth
            // flow is ignored.
            for (int i = 0; i < airFlowData.Count; i++)
            {
                if (i >= pressureData.Count)
                {
                    break;
                }
                newEvent.AddData(airFlowData[i], pressureData[i]);
            }
            // Count is copied from Data after pairing, so it matches the number of points actually
            // stored.
            newEvent.Count = newEvent.Data.Count;
            m_Config.FanEvents.Add(newEvent);
            m_UserAddedFanEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a fire source event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="airwayNumber"></param>
        /// <param name="contamFlowRate"></param>
        /// <param name="contamConcentration"></param>
        /// <param name="heatInput"></param>
        /// <param name="o2ConcLeavingFire"></param>
        /// <param name="contamPerCuFtO2"></param>
        /// <param name="heatPerCuFtO2"></param>
        /// <param name="standardAirFlow"></param>
        /// <param name="transitionTime"></param>
        public void AddFireSourceEvent(double timestamp, int airwayNumber, double contamFlowRate, double contamConcentration, double heatInput, double o2ConcLeavingFire, double contamPerCuFtO2, double heatPerCuFtO2, double standardAirFlow, double transitionTime)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.AirwayEvents.FireSourceEvent newEvent = new MELVANIA.Events.AirwayEvents.FireSourceEvent();
            // Handled by the configuration's legacy path like the other airway events. Every value
            // is stored as given, with no range check here.
            newEvent.EventType = (int)MELVANIA.Events.EventType.AddFire;
            newEvent.TS = timestamp;
            newEvent.AirwayNo = airwayNumber;
            newEvent.ContamFlowRate = contamFlowRate;
            newEvent.ContamConcentration = contamConcentration;
            newEvent.HeatInput = heatInput;
            newEvent.O2ConcLeavingFire = o2ConcLeavingFire;
            newEvent.ContamPerCuFtO2 = contamPerCuFtO2;
            newEvent.HeatPerCuFtO2 = heatPerCuFtO2;
            newEvent.StandardAirFlow = standardAirFlow;
            newEvent.TransitionTime = transitionTime;
            m_Config.FireSourceEvents.Add(newEvent);
            m_UserAddedFireSourceEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds an clear fire event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="airwayNumber"></param>
        public void AddClearFireEvent(double timestamp, int airwayNumber)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.AirwayEvents.ClearFireEvent newEvent = new MELVANIA.Events.AirwayEvents.ClearFireEvent();
            // Also handled by the legacy path. The airway number is not checked against the
            // configuration here.
            newEvent.EventType = (int)MELVANIA.Events.EventType.RemoveFire;
            newEvent.TS = timestamp;
            newEvent.AirwayNo = airwayNumber;
            m_Config.ClearFireEvents.Add(newEvent);
            m_UserAddedClearFireEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds an change time increment event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="timeIncrement"></param>
        public void AddChangeTimeIncrementEvent(double timestamp, double timeIncrement)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.SettingEvents.ChangeTimeIncrementEvent newEvent = new MELVANIA.Events.SettingEvents.ChangeTimeIncrementEvent();
            // Handled by the configuration's legacy path, not by ProcessChangeParameterEvent, so
            // it differs from a ChangeParameter event for TimeIncrement.
            newEvent.EventType = (int)MELVANIA.Events.EventType.ChangeTimeIncrement;
            newEvent.TS = timestamp;
            newEvent.TimeIncrement = timeIncrement;
            m_Config.ChangeTimeIncrementEvents.Add(newEvent);
            m_UserAddedChangeTimeIncrementEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a change output time interval event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="outputTimeInterval"></param>
        public void AddChangeOutputTimeIntervalEvent(double timestamp, double outputTimeInterval)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.SettingEvents.ChangeOutputTimeIntervalEvent newEvent = new MELVANIA.Events.SettingEvents.ChangeOutputTimeIntervalEvent();
            // Also a legacy-path event. It is separate from the periodic DataReport event, whose
            // recurring interval BuildEventQueue takes from TimeIntervalForReport at load time.
            newEvent.EventType = (int)MELVANIA.Events.EventType.ChangeOutputTimeInterval;
            newEvent.TS = timestamp;
            newEvent.TimeIntervalForReport = outputTimeInterval;
            m_Config.ChangeOutputTimeIntervalEvents.Add(newEvent);
            m_UserAddedChangeOutputTimeIntervalEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a show detailed junction output event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="junctionNumber"></param>
        public void AddShowDetailedJunctionOutputEvent(double timestamp, int junctionNumber)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.SettingEvents.ShowDetailedJunctionOutputEvent newEvent = new MELVANIA.Events.SettingEvents.ShowDetailedJunctionOutputEvent();
            newEvent.EventType = (int)MELVANIA.Events.EventType.ShowDetailedJunctionOutput;
            newEvent.TS = timestamp;
            // The junction number is stored as given; the configuration's legacy path acts on it
            // when the event is due.
            newEvent.JunctionNo = junctionNumber;
            m_Config.ShowDetailedJunctionOutputEvents.Add(newEvent);
            m_UserAddedShowDetailedJunctionOutputEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a change parameter event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        public void AddChangeParameterEvent(double timestamp, MELVANIA.Events.SimulationParameter parameter, double value)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.SettingEvents.ChangeParameterEvent newEvent = new MELVANIA.Events.SettingEvents.ChangeParameterEvent();
            // ChangeParameter events are handled in this class by ProcessChangeParameterEvent,
            // which writes the value straight into m_Config. The value travels as a double
            // whatever the type of the target property.
            newEvent.EventType = (int)MELVANIA.Events.EventType.ChangeParameter;
            newEvent.TS = timestamp;
            newEvent.Parameter = parameter;
            newEvent.Value = value;
            m_Config.ChangeParameterEvents.Add(newEvent);
            m_UserAddedChangeParameterEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a pause event
        /// </summary>
        /// <param name="timestamp"></param>
        public void AddPauseEvent(double timestamp)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.SimulationEvent newEvent = new MELVANIA.Events.SimulationEvent();
            // When processed, this publishes a model snapshot and sets PAUSED. Pause events are
            // stored in the configuration and queued, but kept in no user-added list.
            newEvent.EventType = (int)MELVANIA.Events.EventType.Pause;
            newEvent.TS = timestamp;
            m_Config.SimulationEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a continue event
        /// </summary>
        /// <param name="timestamp"></param>
        public void AddContinueEvent(double timestamp)
        {
            if (m_Config == null)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Please load config.");
                return;
            }

            MELVANIA.Events.SimulationEvent newEvent = new MELVANIA.Events.SimulationEvent();
            // Since simulated time does not advance while paused, a Continue takes effect only
            // when its TS is at or below the time the engine paused at. A later timestamp is not
            // reached while the engine stays paused.
            newEvent.EventType = (int)MELVANIA.Events.EventType.Continue;
            newEvent.TS = timestamp;
            m_Config.SimulationEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a model query event
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="interval"></param>
        public void AddModelQueryEvent(double timestamp, double interval)
        {
            MELVANIA.Events.SimulationEvent newEvent = new MELVANIA.Events.SimulationEvent();
            // When processed, a query publishes the model and pauses the engine, so a Continue is
            // needed to go on.
            newEvent.EventType = (int)MELVANIA.Events.EventType.QuerySimulationModel;
            newEvent.TS = timestamp;
            newEvent.RecurringInterval = interval;
            // An interval of 0 gives a single query. Any other value makes ProcessCurrentEvents
            // re-queue it every interval minutes. Example: TS 5 with interval 10 fires at 5, 15,
            // 25 and so on while within the time span.
            if (interval == 0) // one-time query
            {
                newEvent.Periodic = false;
            }
            else // periodic query
            {
                newEvent.Periodic = true;
            }
            m_Config.SimulationEvents.Add(newEvent);
            m_UserAddedSimulationEvents.Add(newEvent);
            AddEvent(newEvent);
        }

        /// <summary>
        /// Adds a simulation resume event
        /// </summary>
        /// <param name="timestamp"></param>
        public void AddSimulationResumeEvent(double timestamp)
        {
            MELVANIA.Events.SimulationEvent newEvent = new MELVANIA.Events.SimulationEvent();
            // Resume events go only into the configuration's SimulationEvents, not into the live
            // queue. They matter once that configuration is saved and loaded again, when
            // BuildEventQueue marks the run as resuming.
            newEvent.EventType = (int)MELVANIA.Events.EventType.SimulationResume;
            newEvent.TS = timestamp;
            newEvent.RecurringInterval = 0;
            newEvent.Periodic = false;
            // Every earlier SimulationResume is removed first, so SimulationEvents ends up holding
            // only this one.
            for (int j = 0; j < m_Config.SimulationEvents.Count; j++)
            {
                if (m_Config.SimulationEvents[j].EventType == (int)MELVANIA.Events.EventType.SimulationResume)
                {
                    m_Config.SimulationEvents.Remove(m_Config.SimulationEvents[j]);
                    j--;
                }
            }
            m_Config.SimulationEvents.Add(newEvent);
        }

        /// <summary>
        /// Registers a logger callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterLoggerCallback(LogEventHandler handler)
        {
            // The handler is attached to the shared CLogger instance, not to this engine, so it
            // stays attached until removed, whichever engine registered it.
            CLogger.Instance().OnLogReceived += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnLogReceived callback registered");
        }

        /// <summary>
        /// Registers an output callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterOutputCallback(OutputEventHandler handler)
        {
            // Attached to the shared COutput instance, which DoMFire drives through
            // COutput.SendDataReport.
            COutput.Instance().OnOutputReceived += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnOutputReceived callback registered");
        }

        /// <summary>
        /// Registers a data report callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterDataReportCallback(OutputEventHandler handler)
        {
            COutput.Instance().OnDataReportReceived += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnDataReportReceived callback registered");
        }

        /// <summary>
        /// Registers an engine tick callback from thread.
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterEngineTickCallback(EngineTickHandler handler)
        {
            // Tick handlers run on the engine thread with the simulated time in minutes. They are
            // called once per running pass, and a second time on a pass that performs an exchange.
            OnEngineTick += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineTick callback registered");
        }

        /// <summary>
        /// Registers an event queue changed callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterEngineEventQueueCallback(EngineEventQueueChangedHandler handler)
        {
            // Raised on whichever thread changed the queue: the caller's thread for adds and
            // EndSimulation, the engine thread during event processing.
            OnEngineEventQueueChanged += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineEventQueueChanged callback registered");
        }

        /// <summary>
        /// Registers a engine model published callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterEngineModelPublishedCallback(EngineModelPublishedHandler handler)
        {
            // Raised after a successful LoadConfig(string) and on each Pause or
            // QuerySimulationModel event, always with a snapshot from GetSimulationSnapshot.
            OnEngineModelPublished += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineModelPublished callback registered");
        }

        /// <summary>
        /// Registers a engine state changed callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterEngineStateChangedCallback(EngineStateChangedHandler handler)
        {
            // Raised synchronously from ChangeState. For the STOPPED change made by EndSimulation,
            // the handler runs while m_StateLock is held.
            OnEngineStateChanged += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineStateChanged callback registered");
        }

        /// <summary>
        /// Registers a engine monitor published callback
        /// </summary>
        /// <param name="handler"></param>
        public void RegisterEngineMonitorPublishedCallback(EngineMonitorPublishedHandler handler)
        {
            OnEngineMonitorPublished += handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineMonitorPublished callback registered");
        }

        /// <summary>
        /// Unregisters a logger callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterLoggerCallback(LogEventHandler handler)
        {
            // Logs before detaching, the reverse of the order used when registering.
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnLogReceived callback unregistered");
            CLogger.Instance().OnLogReceived -= handler;
        }

        /// <summary>
        /// Unregisters an output callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterOutputCallback(OutputEventHandler handler)
        {
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnOutputReceived callback unregistered");
            COutput.Instance().OnOutputReceived -= handler;
        }

        /// <summary>
        /// Unregisters a data report callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterDataReportCallback(OutputEventHandler handler)
        {
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnDataReportReceived callback unregistered");
            COutput.Instance().OnDataReportReceived -= handler;
        }

        /// <summary>
        /// Unregisters an engine tick callback from thread.
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterEngineTickCallback(EngineTickHandler handler)
        {
            OnEngineTick -= handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineTick callback unregistered");
        }

        /// <summary>
        /// Unregisters a event queue changed callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterEngineEventQueueCallback(EngineEventQueueChangedHandler handler)
        {
            OnEngineEventQueueChanged -= handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineEventQueueChanged callback unregistered");
        }

        /// <summary>
        /// Unregisters a engine model published callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterEngineModelPublishedCallback(EngineModelPublishedHandler handler)
        {
            OnEngineModelPublished -= handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineModelPublished callback unregistered");
        }

        /// <summary>
        /// Unregisters a engine state changed callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterEngineStateChangedCallback(EngineStateChangedHandler handler)
        {
            OnEngineStateChanged -= handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineStateChanged callback unregistered");
        }

        /// <summary>
        /// Unregisters a engine monitor published callback
        /// </summary>
        /// <param name="handler"></param>
        public void UnregisterEngineMonitorPublishedCallback(EngineMonitorPublishedHandler handler)
        {
            OnEngineMonitorPublished -= handler;
            CLogger.LogMsg(LogSeverityLevel.INFO, "OnEngineMonitorPublished callback unregistered");
        }

        /// <summary>
        /// Sets the input units
        /// </summary>
        /// <param name="units"></param>
        public void SetInputUnits(EngineeringUnits units)
        {
            // Takes effect at the next load or reload, since LoadMFire receives it. A successful
            // LoadConfig(string) then replaces it with the units the file reports.
            m_InputUnits = units;
        }

        /// <summary>
        /// Gets the input units
        /// </summary>
        /// <returns></returns>
        public EngineeringUnits GetInputUnits()
        {
            return m_InputUnits;
        }

        /// <summary>
        /// Sets the output units
        /// </summary>
        /// <param name="units"></param>
        public void SetOutputUnits(EngineeringUnits units)
        {
            // Copied into m_Config.OutputUnits only at the start of DoMFire, so a change made
            // during a run waits for the next run.
            m_OutputUnits = units;
        }

        /// <summary>
        /// Gets the output units
        /// </summary>
        /// <returns></returns>
        public EngineeringUnits GetOutputUnits()
        {
            return m_OutputUnits;
        }

        /// <summary>
        /// Sets the boolean that indicates if the engine should be running in continuous mode.
        /// </summary>
        /// <returns></returns>
        public void SetContinuousMode(bool continuous)
        {
            // Also pushed into the current configuration if one is loaded, and DoMFire passes the
            // flag on to the second configuration at the swap. In continuous mode AddEvent accepts
            // any timestamp and the run never reaches COMPLETED, so only EndSimulation or an error
            // ends it.
            m_ContinuousMode = continuous;
            if (m_Config != null)
            {
                m_Config.SetContinuousMode(continuous);
            }
            if (m_ContinuousMode == true)
            {
                CLogger.LogMsg(LogSeverityLevel.INFO, "Engine set to run continuously.");
            }
            else
            {
                CLogger.LogMsg(LogSeverityLevel.INFO, "Engine set to run with fixed timespan.");
            }
        }

        /// <summary>
        /// Indicates if the engine is set to running in continuous mode.
        /// </summary>
        /// <returns></returns>
        public bool IsContinuousMode()
        {
            return m_ContinuousMode;
        }

        /// <summary>
        /// Clear all the events added so far
        /// </summary>
        public void ClearEvents()
        {
            // Also removes the DataReport and model-query events that BuildEventQueue added. They
            // come back only when the queue is rebuilt by the next load.
            m_PendingEvents.Clear();
        }

        /// <summary>
        /// Remove an event
        /// </summary>
        /// <param name="evt"></param>
        public void RemoveEvent(MELVANIA.Events.SimulationEvent evt)
        {
            // Removes the first element that List.Remove finds equal. The event stays in the
            // configuration and user-added lists, so a reload or save brings it back.
            m_PendingEvents.Remove(evt);
        }

        /// <summary>
        /// Check if the configuration is resumed
        /// </summary>
        public bool IsResuming()
        {
            // True from a load whose configuration held a SimulationResume event until that event
            // is processed. While it is true, DoMFire ignores the engine scale.
            return m_ResumingSimulation;
        }

        /// <summary>
        /// Get the time stamp of the resume event
        /// </summary>
        /// <returns></returns>
        public double GetResumeTime()
        {
            // The TS of the last SimulationResume that BuildEventQueue saw, or 0 if there was
            // none.
            return m_ResumeTime;
        }

        /// <summary>
        /// Get number of events
        /// </summary>
        /// <returns></returns>
        public int GetNumberofEvents()
        {
            return m_PendingEvents.Count;
        }

        /// <summary>
        /// Get number of processed events
        /// </summary>
        /// <returns></returns>
        public int GetNumberofProcessedEvents()
        {
            // Counts the events handed to ProcessLegacyEvent since the queue was built. The count
            // restarts from zero when the second phase begins.
            return m_ProcessedLegacyEvents.Count;
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Processes the current events.
        /// </summary>
        internal void ProcessCurrentEvents()
        {
            // An empty queue returns at once.
            if (m_PendingEvents.Count == 0)
            {
                return;
            }

            // Drains the queue from its head while the head's TS is at or below the current
            // simulated time. Runs on the engine thread once per DoMFire loop pass, including
            // while paused.
            while (m_PendingEvents.Count > 0)
            {
                MELVANIA.Events.SimulationEvent currentEvent;
                lock (m_EventQueueLock)
                {
                    // The lock covers only the read of the head. The event is handled outside it,
                    // so callers adding events are not blocked while handlers run.
                    currentEvent = m_PendingEvents[0];
                }

                // Only process if the time arrived
                if (currentEvent.TS > m_CurrentTime)
                {
                    // Because the queue is sorted, nothing behind the head is due either, so the
                    // pass ends here.
                    break;
                }

                // Marks events handed to the configuration. These are never re-queued, even if
                // flagged Periodic.
                bool legacy = false;

                // Cast the event to the actual type to get the data associated with it.
                MELVANIA.Events.EventType currentEventType = (MELVANIA.Events.EventType)currentEvent.EventType;
                CLogger.LogMsg(LogSeverityLevel.INFO, "Processing " + currentEventType + " Event");

                EngineModelPublishedHandler modelPublishedHandler;

                switch (currentEventType)
                {
                    case Events.EventType.Pause:
                        // The snapshot is taken before PAUSED is set and is built on the engine
                        // thread between solver calls.
                        Dictionary<string, Object> networkModelOnPause = GetSimulationSnapshot();
                        modelPublishedHandler = OnEngineModelPublished;
                        if (modelPublishedHandler != null)
                        {
                            modelPublishedHandler(networkModelOnPause);
                        }
                        ChangeState(EngineState.PAUSED);
                        break;
                    case Events.EventType.Continue:
                        ChangeState(EngineState.RUNNING);
                        break;
                    case Events.EventType.ChangeParameter:

                        ProcessChangeParameterEvent((MELVANIA.Events.SettingEvents.ChangeParameterEvent)currentEvent);
                        break;
                    case Events.EventType.DataReport:
                        // Only flags the report. DoMFire sends it at its next exchange, after that
                        // exchange's DoMFire2 call.
                        m_DataReportPending = true;
                        break;
                    case Events.EventType.QuerySimulationModel:
                        Dictionary<string, Object> networkModelOnQuery = GetSimulationSnapshot();
                        modelPublishedHandler = OnEngineModelPublished;
                        if (modelPublishedHandler != null)
                        {
                            modelPublishedHandler(networkModelOnQuery);
                        }
                        // A model query pauses the engine just as a Pause event does.
                        ChangeState(EngineState.PAUSED);
                        break;
                    case Events.EventType.SimulationResume:
                        // Clearing the flag makes DoMFire use m_EngineScale again from its next
                        // pass.
                        m_ResumingSimulation = false;
                        break;
                    default:
                        legacy = true;
                        // Every other type, including the airway and setting events from the Add
                        // methods, is applied by the configuration and remembered for the second
                        // phase.
                        m_Config.ProcessLegacyEvent(currentEvent);
                        m_ProcessedLegacyEvents.Add(currentEvent);
                        break;
                }

                // The event is removed only after its handler has run, so a handler that reads the
                // queue still sees it; by reference, as an event added meanwhile may stand before it.
                lock (m_EventQueueLock)
                {
                    m_PendingEvents.Remove(currentEvent);
                }

                // Periodic event, restart it
                if (legacy == false)
                {
                    // Periodic events handled here move their own TS forward and go back into the
                    // queue as the same object. Example: a DataReport with interval 1.0 at TS 3.0
                    // becomes TS 4.0. If the new TS lies past a fixed time span, the event is
                    // dropped.
                    if (currentEvent.Periodic == true)
                    {
                        double nextTimestamp = currentEvent.RecurringInterval + currentEvent.TS;
                        currentEvent.TS = nextTimestamp;
                        //Do not loop if the next time stamp is bigger than the results time.
                        if (nextTimestamp <= m_Config.TimeSpan || m_ContinuousMode == true)
                        {
                            // AddEvent re-sorts the event into the queue, and if its new TS is
                            // still due, this same pass handles it again. Example: at time 5.0, an
                            // event at 3.0 with interval 1.0 runs at 3.0, 4.0 and 5.0, then waits
                            // at 6.0.
                            AddEvent(currentEvent);
                        }
                    }
                }

                // Raised once per handled event, after its removal and any re-queue.
                EngineEventQueueChangedHandler evt = OnEngineEventQueueChanged;
                if (evt != null)
                {
                    evt();
                }

            } // end while events processing
        }

        /// <summary>
        /// Builds the event queue.
        /// </summary>
        private void BuildEventQueue()
        {
            // Rebuilds the queue for the current m_Config: first the configuration's events, then
            // the user-added events, then the engine's own periodic DataReport and, if enabled, a
            // model query. It is called from LoadConfig after m_Config is set, and it needs that,
            // because AddEvent checks timestamps against it.
            CLogger.LogMsg(LogSeverityLevel.INFO, "Building Event Queue");
            m_PendingEvents.Clear();
            m_ProcessedLegacyEvents.Clear();
            m_ResumingSimulation = false;
            m_ResumeTime = 0;

            // Add events from configuration
            for (int i = 0; i < m_Config.Events.Count; i++)
            {
                // Configuration events past a fixed time span are dropped by AddEvent here like
                // any others.
                AddEvent(m_Config.Events[i]);
                // Any SimulationResume sets the resuming flag, and the last one found decides
                // m_ResumeTime.
                if (m_Config.Events[i].EventType == (int)MELVANIA.Events.EventType.SimulationResume)
                {
                    m_ResumingSimulation = true;
                    m_ResumeTime = m_Config.Events[i].TS;
                }
            }

            // Add events added by user
            foreach (Events.AirwayEvents.AirwayNormalEvent evt in m_UserAddedAirwayNormalEvents)
            {
                // Replaying the user-added lists keeps events from the Add methods across a reload
                // of the same file or the reload inside SaveConfig.
                AddEvent(evt);
            }
            foreach (Events.AirwayEvents.FanEvent evt in m_UserAddedFanEvents)
            {
                AddEvent(evt);
            }
            foreach (Events.AirwayEvents.FireSourceEvent evt in m_UserAddedFireSourceEvents)
            {
                AddEvent(evt);
            }
            foreach (Events.AirwayEvents.ClearFireEvent evt in m_UserAddedClearFireEvents)
            {
                AddEvent(evt);
            }
            foreach (Events.SettingEvents.ChangeTimeIncrementEvent evt in m_UserAddedChangeTimeIncrementEvents)
            {
                AddEvent(evt);
            }
            foreach (Events.SettingEvents.ChangeOutputTimeIntervalEvent evt in m_UserAddedChangeOutputTimeIntervalEvents)
            {
                AddEvent(evt);
            }
            foreach (Events.SettingEvents.ShowDetailedJunctionOutputEvent evt in m_UserAddedShowDetailedJunctionOutputEvents)
            {
                AddEvent(evt);
            }
            foreach (Events.SettingEvents.ChangeParameterEvent evt in m_UserAddedChangeParameterEvents)
            {
                AddEvent(evt);
            }

            // Add default engine events
            MELVANIA.Events.SimulationEvent dataCollectionEvent = new MELVANIA.Events.SimulationEvent();
            dataCollectionEvent.EventType = (int)MELVANIA.Events.EventType.DataReport;
            // Starts at TS 0, so a report is flagged on the first pass, then recurs every
            // TimeIntervalForReport minutes as read at build time. A later ChangeParameter to that
            // setting does not reach this event.
            dataCollectionEvent.Periodic = true;
            dataCollectionEvent.TS = 0;
            dataCollectionEvent.RecurringInterval = m_Config.TimeIntervalForReport; // <--- notice that data reporting is independent of compute intervals
            AddEvent(dataCollectionEvent);

            // Add default engine events
            if (m_Config.TimeIntervalForModelQuery > 0)
            {
                // Created only when TimeIntervalForModelQuery is positive. Being a
                // QuerySimulationModel event, each occurrence publishes the model and pauses the
                // engine.
                MELVANIA.Events.SimulationEvent publishEvent = new MELVANIA.Events.SimulationEvent();
                publishEvent.EventType = (int)MELVANIA.Events.EventType.QuerySimulationModel;
                publishEvent.Periodic = true;
                publishEvent.TS = 0;
                publishEvent.RecurringInterval = m_Config.TimeIntervalForModelQuery;
                AddEvent(publishEvent);
            }

        }

        /// <summary>
        /// Dumps the memory for the whole engine.
        /// </summary>
        private void DumpMemory()
        {
            // Writes a plain-text dump to a fixed file path, replacing any earlier file. It covers
            // the engine's timers and state, the configuration's scalar settings, and then each
            // airway, junction, fan and mesh.
            StreamWriter sWriter = new StreamWriter(@"Z:\dev\MELVANIA\TestApp\test case 1\MELVANIA_ENGINE.txt");
            sWriter.WriteLine("Current Time\t\t{0,1:0.00000}", m_CurrentTime);
            sWriter.WriteLine("Engine Scale\t\t{0,1:0.00000}", m_EngineScale);
            sWriter.WriteLine("DataReportEvent\t\t{0}", m_DataReportPending);
            sWriter.WriteLine("Current Engine State\t\t{0}", m_CurrentState);

            sWriter.WriteLine("AutoStart\t\t{0}", m_Config.AutoStart);
            sWriter.WriteLine("AverageConductivity\t\t{0,0:0.00000000}", m_Config.AverageConductivity);
            sWriter.WriteLine("AverageCrossSection\t\t{0,0:0.00000000}", m_Config.AverageCrossSection);
            sWriter.WriteLine("AverageDiffusivity\t\t{0,0:0.00000000}", m_Config.AverageDiffusivity);
            sWriter.WriteLine("AverageFrictionFactor\t\t{0,0:0.00000000}", m_Config.AverageFrictionFactor);
            sWriter.WriteLine("AverageLength\t\t{0,0:0.00000000}", m_Config.AverageLength);
            sWriter.WriteLine("AveragePerimiter\t\t{0,0:0.00000000}", m_Config.AveragePerimiter);
            sWriter.WriteLine("AvgValueDataPresent\t\t{0}", m_Config.AvgValueDataPresent);
            sWriter.WriteLine("CH4Criteria\t\t{0,0:0.00000000}", m_Config.CH4Criteria);
            sWriter.WriteLine("CH4WarningLimit\t\t{0,0:0.00000000}", m_Config.CH4WarningLimit);
            sWriter.WriteLine("FanCurveBoundry\t\t{0}", m_Config.FanCurveBoundry);
            sWriter.WriteLine("FumeCriteria\t\t{0,0:0.00000000}", m_Config.FumeCriteria);
            sWriter.WriteLine("FumeWarningLimit\t\t{0,0:0.00000000}", m_Config.FumeWarningLimit);
            sWriter.WriteLine("InputUnits\t\t{0}", m_Config.InputUnits);
            sWriter.WriteLine("MaxDynamicIterations\t\t{0}", m_Config.MaxDynamicIterations);
            sWriter.WriteLine("MaxTemperatureIterations\t\t{0}", m_Config.MaxTemperatureIterations);
            sWriter.WriteLine("NetworkOnly\t\t{0}", m_Config.NetworkOnly);
            sWriter.WriteLine("PressureDropWarningLimit\t\t{0,0:0.00000000}", m_Config.PressureDropWarningLimit);
            sWriter.WriteLine("StartJunctionTemperature\t\t{0,0:0.00000000}", m_Config.StartJunctionTemperature);
            sWriter.WriteLine("TemperatureCriteria\t\t{0,0:0.00000000}", m_Config.TemperatureCriteria);
            sWriter.WriteLine("TemperatureLimit\t\t{0,0:0.00000000}", m_Config.TemperatureLimit);
            sWriter.WriteLine("TemperatureOnly\t\t{0}", m_Config.TemperatureOnly);
            sWriter.WriteLine("TimeAfterEvent\t\t{0,0:0.00000000}", m_Config.TimeAfterEvent);
            sWriter.WriteLine("TimeEquillibrium\t\t{0,0:0.00000000}", m_Config.TimeEquillibrium);
            sWriter.WriteLine("TimeIncrement\t\t{0,0:0.00000000}", m_Config.TimeIncrement);
            sWriter.WriteLine("TransientState\t\t{0}", m_Config.TransientState);

            // Each block starts with its count, followed by one group of lines per item.
            sWriter.WriteLine("Number of Airways\t\t{0}", m_Config.Airways.Count);
            for (int i = 0; i < m_Config.Airways.Count; i++)
            {
                sWriter.WriteLine("Airway Number:\t{0}", m_Config.Airways[i].Number);
                sWriter.WriteLine("Airway Type:\t{0}", m_Config.Airways[i].Type);
                sWriter.WriteLine("StartJunction:\t{0}", m_Config.Airways[i].StartJunction);
                sWriter.WriteLine("EndJunction:\t{0}", m_Config.Airways[i].EndJunction);
                sWriter.WriteLine("Length:\t{0,0:0.00000000}", m_Config.Airways[i].Length);
                sWriter.WriteLine("AverageTemperature:\t{0,0:0.00000000}", m_Config.Airways[i].AverageTemperature);
                sWriter.WriteLine("AverageTemperatureBkp:\t{0,0:0.00000000}", m_Config.Airways[i].AverageTemperatureBkp);
                sWriter.WriteLine("AvgFlowRateAtReversal:\t{0,0:0.00000000}", m_Config.Airways[i].AvgFlowRateAtReversal);

                sWriter.WriteLine("Biot:\t{0,0:0.00000000}", m_Config.Airways[i].Biot);
                sWriter.WriteLine("CH4EmissionRateAirway:\t{0,0:0.00000000}", m_Config.Airways[i].CH4EmissionRateAirway);
                sWriter.WriteLine("CH4EmissionRateSurfArea:\t{0,0:0.00000000}", m_Config.Airways[i].CH4EmissionRateSurfArea);
                sWriter.WriteLine("CoeffOfAge:\t{0,0:0.00000000}", m_Config.Airways[i].CoeffOfAge);
                sWriter.WriteLine("CollectDetailedData:\t{0,0:0.00000000}", m_Config.Airways[i].CollectDetailedData);
                sWriter.WriteLine("ControlVolumeDataCount:\t{0,0:0.00000000}", m_Config.Airways[i].ControlVolumeDataCount);
                sWriter.WriteLine("ControlVolumeDataCountBkp:\t{0,0:0.00000000}", m_Config.Airways[i].ControlVolumeDataCountBkp);
                sWriter.WriteLine("ControlVolumeDataFlag:\t{0,0:0.00000000}", m_Config.Airways[i].ControlVolumeDataFlag);
                sWriter.WriteLine("ControlVolumeDataFlagBkp:\t{0,0:0.00000000}", m_Config.Airways[i].ControlVolumeDataFlagBkp);
                sWriter.WriteLine("ControlVolumeDataIndex:\t{0,0:0.00000000}", m_Config.Airways[i].ControlVolumeDataIndex);
                sWriter.WriteLine("CrossSectionalArea:\t{0,0:0.00000000}", m_Config.Airways[i].CrossSectionalArea);
                sWriter.WriteLine("ElevationDifference:\t{0,0:0.00000000}", m_Config.Airways[i].ElevationDifference);
                sWriter.WriteLine("ElevationPerTemperature:\t{0,0:0.00000000}", m_Config.Airways[i].ElevationPerTemperature);
                sWriter.WriteLine("FlowRate:\t{0,0:0.00000000}", m_Config.Airways[i].FlowRate);
                sWriter.WriteLine("FlowRateBkp:\t{0,0:0.00000000}", m_Config.Airways[i].FlowRateBkp);
                sWriter.WriteLine("FlowRateDamped:\t{0,0:0.00000000}", m_Config.Airways[i].FlowRateDamped);
                sWriter.WriteLine("FlowRateDelta:\t{0,0:0.00000000}", m_Config.Airways[i].FlowRateDelta);
                sWriter.WriteLine("FlowRateInter:\t{0,0:0.00000000}", m_Config.Airways[i].FlowRateInter);
                sWriter.WriteLine("FrictionFactor:\t{0,0:0.00000000}", m_Config.Airways[i].FrictionFactor);
                sWriter.WriteLine("IntervalReversals:\t{0,0:0.00000000}", m_Config.Airways[i].IntervalReversals);
                sWriter.WriteLine("IterAvgFlowRate Length:\t{0,0:0.00000000}", m_Config.Airways[i].IterAvgFlowRate.Length);
                // Array lengths are written before their values, and the values follow on one
                // tab-separated line.
                for (int j = 0; j < m_Config.Airways[i].IterAvgFlowRate.Length; j++)
                {
                    sWriter.Write("{0,0:0.00000000}\t", m_Config.Airways[i].IterAvgFlowRate[j]);
                }
                sWriter.WriteLine("");
                sWriter.WriteLine("IterAvgTemp Lentgh:\t{0,0:0.00000000}", m_Config.Airways[i].IterAvgTemp.Length);
                for (int j = 0; j < m_Config.Airways[i].IterAvgTemp.Length; j++)
                {
                    sWriter.Write("{0,0:0.00000000}\t", m_Config.Airways[i].IterAvgTemp[j]);
                }
                sWriter.WriteLine("");

                sWriter.WriteLine("Perimeter:\t{0,0:0.00000000}", m_Config.Airways[i].Perimeter);
                sWriter.WriteLine("PressureLoss:\t{0,0:0.00000000}", m_Config.Airways[i].PressureLoss);
                sWriter.WriteLine("Resistance:\t{0,0:0.00000000}", m_Config.Airways[i].Resistance);
                sWriter.WriteLine("ResistanceBkp:\t{0,0:0.00000000}", m_Config.Airways[i].ResistanceBkp);
                sWriter.WriteLine("ResistanceXFlowRate:\t{0,0:0.00000000}", m_Config.Airways[i].ResistanceXFlowRate);
                sWriter.WriteLine("RoadBegTemperature:\t{0,0:0.00000000}", m_Config.Airways[i].RoadBegTemperature);
                sWriter.WriteLine("RoadBegTemperatureBkp:\t{0,0:0.00000000}", m_Config.Airways[i].RoadBegTemperatureBkp);
                sWriter.WriteLine("RoadBegTemperatureInter:\t{0,0:0.00000000}", m_Config.Airways[i].RoadBegTemperatureInter);
                sWriter.WriteLine("RoadEndCH4Conc:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndCH4Conc);
                sWriter.WriteLine("RoadEndCH4ConcBkp:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndCH4ConcBkp);
                sWriter.WriteLine("RoadEndContamConc:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndContamConc);
                sWriter.WriteLine("RoadEndContamConcBkp:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndContamConcBkp);
                sWriter.WriteLine("RoadEndTemperature:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndTemperature);
                sWriter.WriteLine("RoadEndTemperatureBkp:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndTemperatureBkp);
                sWriter.WriteLine("RoadEndTemperatureInter:\t{0,0:0.00000000}", m_Config.Airways[i].RoadEndTemperatureInter);
                sWriter.WriteLine("RockTemperature:\t{0,0:0.00000000}", m_Config.Airways[i].RockTemperature);
                sWriter.WriteLine("SimulationReversals:\t{0,0:0.00000000}", m_Config.Airways[i].SimulationReversals);
                sWriter.WriteLine("StandardResistance:\t{0,0:0.00000000}", m_Config.Airways[i].StandardResistance);
                sWriter.WriteLine("StartJunctionBkp:\t{0,0:0.00000000}", m_Config.Airways[i].StartJunctionBkp);
                sWriter.WriteLine("TemperatureByElevation:\t{0,0:0.00000000}", m_Config.Airways[i].TemperatureByElevation);
                sWriter.WriteLine("TemperatureExponent:\t{0,0:0.00000000}", m_Config.Airways[i].TemperatureExponent);
                sWriter.WriteLine("ThermalConductivity:\t{0,0:0.00000000}", m_Config.Airways[i].ThermalConductivity);
                sWriter.WriteLine("ThermalDefusivity:\t{0,0:0.00000000}", m_Config.Airways[i].ThermalDefusivity);
                sWriter.WriteLine("");
            }

            sWriter.WriteLine("Number of Junctions\t\t{0}", m_Config.Junctions.Count);
            for (int i = 0; i < m_Config.Junctions.Count; i++)
            {
                sWriter.WriteLine("Junction Number:\t{0}", m_Config.Junctions[i].Number);
                sWriter.WriteLine("AtmosphereJuncType:\t{0}", m_Config.Junctions[i].AtmosphereJuncType);
                sWriter.WriteLine("AtmosphereTemperature:\t{0,0:0.00000000}", m_Config.Junctions[i].AtmosphereTemperature);
                sWriter.WriteLine("CH4Concentration:\t{0,0:0.00000000}", m_Config.Junctions[i].CH4Concentration);
                sWriter.WriteLine("CH4ConcentrationBkp:\t{0,0:0.00000000}", m_Config.Junctions[i].CH4ConcentrationBkp);
                sWriter.WriteLine("CH4InitialConc:\t{0,0:0.00000000}", m_Config.Junctions[i].CH4InitialConc);
                sWriter.WriteLine("ConditionChanged:\t{0,0:0.00000000}", m_Config.Junctions[i].ConditionChanged);
                sWriter.WriteLine("ConnectedAirway:\t{0,0:0.00000000}", m_Config.Junctions[i].ConnectedAirway);
                sWriter.WriteLine("ContamConcentration:\t{0,0:0.00000000}", m_Config.Junctions[i].ContamConcentration);
                sWriter.WriteLine("ContamConcentrationBkp:\t{0,0:0.00000000}", m_Config.Junctions[i].ContamConcentrationBkp);
                sWriter.WriteLine("Elevation:\t{0,0:0.00000000}", m_Config.Junctions[i].Elevation);
                sWriter.WriteLine("EnteringAirwayCount:\t{0,0:0.00000000}", m_Config.Junctions[i].EnteringAirwayCount);
                sWriter.Write("EnteringAirways:");
                // Entering and exiting airways are read up to the junction's stored counts, not up
                // to the array lengths.
                for (int j = 0; j < m_Config.Junctions[i].EnteringAirwayCount; j++)
                {
                    sWriter.Write("\t{0,0:0.00000000}", m_Config.Junctions[i].EnteringAirways[j]);
                }
                sWriter.WriteLine("");
                sWriter.WriteLine("ExitingAirwayCount:\t{0,0:0.00000000}", m_Config.Junctions[i].ExitingAirwayCount);
                sWriter.Write("ExitingAirways:");
                for (int j = 0; j < m_Config.Junctions[i].ExitingAirwayCount; j++)
                {
                    sWriter.Write("\t{0,0:0.00000000}", m_Config.Junctions[i].ExitingAirways[j]);
                }
                sWriter.WriteLine("");
                sWriter.WriteLine("IsInAtmosphere:\t{0,0:0.00000000}", m_Config.Junctions[i].IsInAtmosphere);
                sWriter.WriteLine("Temperature:\t{0,0:0.00000000}", m_Config.Junctions[i].Temperature);
                sWriter.WriteLine("TemperatureBkp:\t{0,0:0.00000000}", m_Config.Junctions[i].TemperatureBkp);
                sWriter.WriteLine("TemperatureInter:\t{0,0:0.00000000}", m_Config.Junctions[i].TemperatureInter);
                sWriter.WriteLine("TimeIntervalIncrement:\t{0,0:0.00000000}", m_Config.Junctions[i].TimeIntervalIncrement);
                sWriter.WriteLine("TotalAirFlow:\t{0,0:0.00000000}", m_Config.Junctions[i].TotalAirFlow);
                sWriter.WriteLine("TotalCH4:\t{0,0:0.00000000}", m_Config.Junctions[i].TotalCH4);
                sWriter.WriteLine("TotalContaminant:\t{0,0:0.00000000}", m_Config.Junctions[i].TotalContaminant);
                sWriter.WriteLine("TotalHeat:\t{0,0:0.00000000}", m_Config.Junctions[i].TotalHeat);
            }

            sWriter.WriteLine("Number of Fans\t\t{0}", m_Config.Fans.Count);
            for (int i = 0; i < m_Config.Fans.Count; i++)
            {
                sWriter.WriteLine("AirwayNo\t\t{0}", m_Config.Fans[i].AirwayNo);
                sWriter.WriteLine("CurveFittingMethod\t\t{0}", m_Config.Fans[i].CurveFittingMethod);
                for (int j = 0; j < m_Config.Fans[i].AirFlowData.Length; j++)
                {
                    sWriter.WriteLine("AirFlowData\t\t{0},\t{1,0:0.00000000}", j, m_Config.Fans[i].AirFlowData[j]);
                }
                sWriter.WriteLine("CharacteristicsExceeded\t\t{0}", m_Config.Fans[i].CharacteristicsExceeded);
                sWriter.WriteLine("CoeffCount\t\t{0}", m_Config.Fans[i].CoeffCount);
                sWriter.WriteLine("CurveFittingDone\t\t{0}", m_Config.Fans[i].CurveFittingDone);
                sWriter.WriteLine("FanCharacteristic\t\t{0}", m_Config.Fans[i].FanCharacteristic);
                sWriter.WriteLine("");
            }

            sWriter.WriteLine("Meshes Count:\t{0}", m_Config.Meshes.Count);
            for (int i = 0; i < m_Config.Meshes.Count; i++)
            {
                sWriter.WriteLine("Mesh Number\t\t{0}", m_Config.Meshes[i].Number);
                sWriter.WriteLine("AccumulatedNVP\t\t{0,0:0.00000000}", m_Config.Meshes[i].AccumulatedNVP);
                sWriter.WriteLine("MeshListCount\t\t{0}", m_Config.Meshes[i].MeshListCount);

                for (int j = 0; j < m_Config.Meshes[i].MeshList.Count; j++)
                {
                    sWriter.WriteLine("Mesh\t{0}\t\tAirwayIndex\t\t{0}", m_Config.Meshes[i].Number, m_Config.Meshes[i].MeshList[j].AirwayIndex);
                    sWriter.WriteLine("Mesh\t{0}\t\tFlowDirection\t\t{0}", m_Config.Meshes[i].Number, m_Config.Meshes[i].MeshList[j].FlowDirection);
                }
                sWriter.WriteLine("");
            }

            sWriter.WriteLine("Resuming: true if the configuration is resumed:\t{0}", m_ResumingSimulation);
            sWriter.WriteLine("Timestamp of the resume event:\t{0}", m_ResumeTime);

            // Close flushes the buffered text to the file.
            sWriter.Close();

        }

        /// <summary>
        /// Performs the network simulation.
        /// </summary>
        private void DoMFire()
        {
            // Thread body started by RunSimulation. It runs the first-phase setup and network
            // summary, then loops: it advances simulated time from real elapsed time, handles due
            // events and calls DoMFire2 at each increment, until the state is COMPLETED or
            // STOPPED. A completed run then swaps in the second configuration for its phase.
            // Solver failures and exceptions end the thread in FATAL_ERROR.
            CLogger.LogMsg(LogSeverityLevel.DEBUG, "Entering MFireEngine Thread");

            try
            {
                // The output units are fixed for the whole run at this point.
                m_Config.OutputUnits = m_OutputUnits;
                m_Config.InitMFire1A();

                // Output the network summary before the simulation.
                if (!m_Config.DoMFire1a())
                {
                    // The thread ends here without the second phase, and the state stays
                    // FATAL_ERROR until EndSimulation.
                    ChangeState(EngineState.FATAL_ERROR);
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "MFire1a was unsuccessful");
                    return;
                }

                // One report goes out before the first step, ahead of any DataReport event.
                COutput.SendDataReport();
                m_Config.InitMFire2();

                // Run-time arithmetic progression
                double currentMS, previousMS;// In milliseconds
                double tempMS, msDelta;
                double configInterval = m_Config.TimeIncrement * 1000;

                // Startup speed
                double currentSpeed = 1000;

                // Timers
                double simulation = 0, interval = 0;
                // The tick count taken here is passed unchanged to every DoMFire2 call.
                int start_time;
                double currentSimulationTime = 0;

                // Only the millisecond component of the wall clock, 0 to 999, is kept, so the gaps
                // below are worked out modulo one second.
                currentMS = DateTime.Now.TimeOfDay.Milliseconds;
                start_time = System.Environment.TickCount;
                // While PAUSED the loop still spins every 5 ms and handles due events, but
                // simulated time does not advance.
                while (m_CurrentState != EngineState.COMPLETED && m_CurrentState != EngineState.STOPPED)
                {
                    // Service the Engine Event Queue
                    // Simulated Events will occur here
                    ProcessCurrentEvents();
                    // A ChangeTimeIncrement event changes the exchange interval from here on (the
                    // step in force; a changed TimeIncrement parameter waits for the next load).
                    configInterval = m_Config.TimeSpanIncrement * 1000;

                    // Simulation is running, and we aren't restarting it modifications.
                    if (m_CurrentState == EngineState.RUNNING)
                    {
                        // calculate real time passed
                        previousMS = currentMS;
                        currentMS = DateTime.Now.TimeOfDay.Milliseconds;

                        // If we're resuming, we did restarting it modifications, so
                        // un-skew the delta counter and run one MFire2 cycle per real second.
                        if (m_ResumingSimulation)
                        {
                            // With a resume pending, each real millisecond counts as 1000
                            // simulated ones, which the cap below turns into a step of one
                            // simulated second on nearly every pass.
                            tempMS = 1000;
                        }
                        else
                        {
                            tempMS = m_EngineScale;
                        }
                        currentSpeed = tempMS;

                        // determine time passed
                        // Wrap around the clock
                        // previous time is larger than current time
                        if (currentMS >= previousMS)
                        {
                            // Example: previous 120 and current 470 give a gap of 350 ms.
                            msDelta = (currentMS - previousMS);
                        }
                        else
                        {
                            // Example: previous 900 and current 100 give 100 + 1000 - 900 = 200
                            // ms. A real gap longer than a second, as after a pause, still comes
                            // out below 1000.
                            msDelta = ((currentMS + 1000) - previousMS);
                        }

                        // Turns real time into simulated time; with scale 10, a 7 ms gap gives 70
                        // simulated ms.
                        msDelta = msDelta * tempMS;
                        // Caps each step at one simulated second whatever the scale; with scale
                        // 10000 and a 6 ms gap, 60000 becomes 1000.
                        if (msDelta >= 1000)
                        {
                            tempMS = 1000.0;
                        }
                        else // speed up
                        {
                            tempMS = msDelta;
                        }

                        msDelta = tempMS;

                        // add time to total amount passed
                        simulation = tempMS + simulation;

                        // add time to amount since last exchange
                        interval = tempMS + interval;

                        // Do an exchange if it should be done
                        // Exchange with the computer model
                        if (interval >= configInterval)
                        {
                            // Support Abort
                            if (!m_Config.DoMFire2(start_time))
                            {
                                // Ends the thread in FATAL_ERROR without running the second phase.
                                ChangeState(EngineState.FATAL_ERROR);
                                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "MFire2 was unsuccessful");
                                return;
                            }

                            // Send Data Report events
                            if (m_DataReportPending == true)
                            {
                                // The flagged report is sent right after the solver step and then
                                // cleared, so it goes out once.
                                COutput.SendDataReport();
                                m_DataReportPending = false;
                            }

                            // Set current simulation time
                            currentSimulationTime = (simulation / 1000.0 / 60.0);

                            // Notify everyone that the engine just ticked
                            m_CurrentTime = currentSimulationTime;
                            // Ticks here and again after this block, so passes with an exchange
                            // notify listeners twice with the same time.
                            EngineTickHandler evt = OnEngineTick;
                            if (evt != null)
                            {
                                evt(currentSimulationTime);
                            }

                            // Adjust for next tick
                            interval = interval - configInterval;
                            CLogger.LogMsg(LogSeverityLevel.DEBUG, "Sleeping MFire Task " + (m_Config.TimeIncrement / currentSpeed) + " sec");
                        }

                        // Track the current simulation time
                        currentSimulationTime = (simulation / 1000.0 / 60.0);
                        // The simulation total is in milliseconds, so dividing by 1000 and by 60
                        // gives minutes, the unit of event timestamps and TimeSpan; 90000 ms
                        // becomes 1.5 min.
                        m_CurrentTime = currentSimulationTime;

                        // Notify everyone that the engine just ticked
                        EngineTickHandler evtHandler = OnEngineTick;
                        if (evtHandler != null)
                        {
                            evtHandler(currentSimulationTime);
                        }

                    } // end engine running

                    // Yields the processor between passes. It also sets the smallest real gap that
                    // the scale multiplies.
                    Thread.Sleep(5);

                    // Checked outside of engine running state in case of batch mode. The check and
                    // the change are one step, so a STOPPED set by EndSimulation stays.
                    lock (m_StateLock)
                    {
                        // Completion compares simulated minutes with the configured TimeSpan,
                        // which a ChangeParameter event can alter during the run.
                        if (m_CurrentTime >= m_Config.TimeSpan && m_ContinuousMode == false && m_CurrentState != EngineState.STOPPED)
                        {
                            ChangeState(EngineState.COMPLETED);
                        }
                    }
                }

                // Reached after COMPLETED. After a STOPPED set by EndSimulation, the second phase
                // is skipped.
                if (m_CurrentState != EngineState.STOPPED)
                {
                    // The second configuration takes TimeAfterEvent from the first before it
                    // becomes m_Config. From here on, GetConfig and snapshots see the second
                    // configuration.
                    m_Config1B.TimeAfterEvent = m_Config.TimeAfterEvent;
                    MFireConfig swapConfig = m_Config1B;
                    m_Config = swapConfig;
                    swapConfig.SetContinuousMode(m_ContinuousMode);
                    m_Config.InitMFire1B();
                    // The events the first phase handed to ProcessLegacyEvent become the queue
                    // that DoMFire1b reads through this engine, and a fresh list starts collecting
                    // again.
                    m_PendingEvents = m_ProcessedLegacyEvents;
                    m_ProcessedLegacyEvents = new List<Events.SimulationEvent>();
                    m_Config.DoMFire1b(this);
                    COutput.SendDataReport();
                    // Model and monitor publishing is conducted in the MFireConfig environment.
                    CLogger.LogMsg(LogSeverityLevel.DEBUG, "Skipping OnEngineModelPublished");
                    CLogger.LogMsg(LogSeverityLevel.DEBUG, "Skipping OnEngineMonitorPublished");
                    // The engine returns to STOPPED only now, so LoadConfig is refused until the
                    // second phase has finished.
                    ChangeState(EngineState.STOPPED);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown on this thread lands here, including one from a listener,
                // and the second phase does not run.
                ChangeState(EngineState.FATAL_ERROR);
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "MFire was unsuccessful");
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ex);
            }

            CLogger.LogMsg(LogSeverityLevel.DEBUG, "Exiting MFireEngine Thread");
        }

        /// <summary>
        /// Processes the change parameter event.
        /// </summary>
        /// <param name="currentEvent">The current event.</param>
        private void ProcessChangeParameterEvent(MELVANIA.Events.SettingEvents.ChangeParameterEvent currentEvent)
        {
            // Writes the event's double Value into the matching m_Config property. Integer
            // properties go through Convert.ToInt32, which rounds to the nearest integer with
            // halves to even (2.5 gives 2, 3.5 gives 4). A value outside the Int32 range throws,
            // which ends the run in FATAL_ERROR. AutoStart becomes true for any non-zero value,
            // and unknown parameters are ignored.
            switch (currentEvent.Parameter)
            {
                case MELVANIA.Events.SimulationParameter.AutoStart:
                    m_Config.AutoStart = Convert.ToBoolean(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.OmitJunctions:
                    m_Config.OmitJunctions = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.NetworkOnly:
                    m_Config.NetworkOnly = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.ReferenceTemperature:
                    m_Config.ReferenceTemperature = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.MaxTemperatureIterations:
                    m_Config.MaxTemperatureIterations = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.MaxDynamicIterations:
                    m_Config.MaxDynamicIterations = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.TemperatureOnly:
                    m_Config.TemperatureOnly = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.TimeIncrement:
                    m_Config.TimeIncrement = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.TimeSpan:
                    // Takes effect at the next completion check in DoMFire. A value below the
                    // current time completes the run on that check unless continuous mode is on.
                    m_Config.TimeSpan = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.OutputDetail:
                    m_Config.OutputDetail = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.TimeIntervalForReport:
                    // Changes only the stored setting. The DataReport event built at load keeps
                    // its own recurring interval.
                    m_Config.TimeIntervalForReport = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.TransientState:
                    m_Config.TransientState = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.ReferenceDensity:
                    m_Config.ReferenceDensity = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.FanCurveBoundry:
                    m_Config.FanCurveBoundry = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.StartJunction:
                    m_Config.StartJunction = Convert.ToInt32(currentEvent.Value);
                    break;
                case MELVANIA.Events.SimulationParameter.StartJunctionTemperature:
                    m_Config.StartJunctionTemperature = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.TimeEquillibrium:
                    m_Config.TimeEquillibrium = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.FumeCriteria:
                    m_Config.FumeCriteria = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.CH4Criteria:
                    m_Config.CH4Criteria = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.TemperatureCriteria:
                    m_Config.TemperatureCriteria = currentEvent.Value;
                    break;

                case MELVANIA.Events.SimulationParameter.PressureDropWarningLimit:
                    m_Config.PressureDropWarningLimit = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.FumeWarningLimit:
                    m_Config.FumeWarningLimit = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.CH4WarningLimit:
                    m_Config.CH4WarningLimit = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.TemperatureLimit:
                    m_Config.TemperatureLimit = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.AverageDiffusivity:
                    m_Config.AverageDiffusivity = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.AverageConductivity:
                    m_Config.AverageConductivity = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.AverageFrictionFactor:
                    m_Config.AverageFrictionFactor = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.AverageLength:
                    m_Config.AverageLength = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.AverageCrossSection:
                    m_Config.AverageCrossSection = currentEvent.Value;
                    break;
                case MELVANIA.Events.SimulationParameter.AveragePerimiter:
                    m_Config.AveragePerimiter = currentEvent.Value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Changes the state of the engine.
        /// </summary>
        /// <param name="state">The state.</param>
        private void ChangeState(EngineState state)
        {
            // Logs the old and new states, stores the new one and notifies listeners on the
            // calling thread. It takes no lock itself: EndSimulation and the completion check wrap
            // it in m_StateLock, and other callers do not.
            CLogger.LogMsg(LogSeverityLevel.DEBUG,
                "Engine changed state: " + m_CurrentState + " -> " + state);

            m_CurrentState = state;

            // Notify any listener that the engine changed state
            EngineStateChangedHandler evt = OnEngineStateChanged;
            if (evt != null)
            {
                // A handler that throws on the engine thread is caught by DoMFire and turns the
                // run into FATAL_ERROR. On a caller's thread the exception reaches that caller.
                evt(state);
            }
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Releases un-managed and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> managed resources are released as well.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose the code allocated objects
            Dispose(true);

            // Tell the garbage collector this object has been disposed and
            // should not be finalized.
            GC.SuppressFinalize(this);

        }
        #endregion

        #region Static Members
        /// <summary>
        /// Public mutable statics shared by all engine instances. This value equals the default
        /// engine scale set in the constructor.
        /// </summary>
        public static double MINIMUM_ENGINE_DELAY = 10000;
        public static int MAXJUNCTIONNUMBER = 99999;
        public static int MAXAIRWAYNUMBER = 99999;
        #endregion

        #region Instance Members

        // Events
        /// <summary>
        /// Occurs when [on engine event queue changed].
        /// </summary>
        public event EngineEventQueueChangedHandler OnEngineEventQueueChanged;

        /// <summary>
        /// Occurs when [on engine tick].
        /// </summary>
        public event EngineTickHandler OnEngineTick;

        /// <summary>
        /// Occurs when [on engine model published].
        /// </summary>
        public event EngineModelPublishedHandler OnEngineModelPublished;

        /// <summary>
        /// Occurs when [on engine state changed].
        /// </summary>
        public event EngineStateChangedHandler OnEngineStateChanged;

        /// <summary>
        /// Occurs when [on engine monitor published].
        /// </summary>
        public event EngineMonitorPublishedHandler OnEngineMonitorPublished;

        /// <summary>
        /// Simulated minutes, written by the engine thread and read by callers without a lock.
        /// </summary>
        private double m_CurrentTime;
        /// <summary>
        /// Multiplier from real to simulated milliseconds used by DoMFire unless a resume is
        /// pending.
        /// </summary>
        private double m_EngineScale;
        private bool m_DataReportPending;
        /// <summary>
        /// Written only through ChangeState; DoMFire's loop reads it on every pass.
        /// </summary>
        private EngineState m_CurrentState;
        /// <summary>
        /// Guards the choice between STOPPED and COMPLETED, so that EndSimulation and the
        /// completion check cannot interleave.
        /// </summary>
        private readonly object m_StateLock = new object();

        // Configuration
        private MFireConfig m_Config;
        /// <summary>
        /// The second, separately parsed configuration, used only after a completed run.
        /// </summary>
        private MFireConfig m_Config1B;
        /// <summary>
        /// Kept sorted by ascending TS, with equal timestamps in arrival order. Inserts and head
        /// reads go through m_EventQueueLock.
        /// </summary>
        private List<MELVANIA.Events.SimulationEvent> m_PendingEvents;
        private readonly object m_EventQueueLock = new object();
        private List<Events.SimulationEvent> m_ProcessedLegacyEvents;

        // Replay events added by user
        private List<Events.AirwayEvents.AirwayNormalEvent> m_UserAddedAirwayNormalEvents;
        private List<Events.AirwayEvents.FanEvent> m_UserAddedFanEvents;
        private List<Events.AirwayEvents.FireSourceEvent> m_UserAddedFireSourceEvents;
        private List<Events.AirwayEvents.ClearFireEvent> m_UserAddedClearFireEvents;
        private List<Events.SettingEvents.ChangeTimeIncrementEvent> m_UserAddedChangeTimeIncrementEvents;
        private List<Events.SettingEvents.ChangeOutputTimeIntervalEvent> m_UserAddedChangeOutputTimeIntervalEvents;
        private List<Events.SettingEvents.ShowDetailedJunctionOutputEvent> m_UserAddedShowDetailedJunctionOutputEvents;
        private List<Events.SettingEvents.ChangeParameterEvent> m_UserAddedChangeParameterEvents;
        private List<Events.SimulationEvent> m_UserAddedSimulationEvents;

        /// <summary>
        /// Set by RunSimulation and cleared by EndSimulation once the thread has exited.
        /// </summary>
        private Thread m_EngineThread;
        /// <summary>
        /// Read by AddEvent, ProcessCurrentEvents, SaveConfig and DoMFire to decide whether the
        /// time span bounds the run.
        /// </summary>
        private bool m_ContinuousMode;
        /// <summary>
        /// Base file for the reload in SaveConfig and the comparison in ConfigChanged. It is set by
        /// a successful LoadConfig(string) or SaveConfig.
        /// </summary>
        private string m_ConfigFile;
        private EngineeringUnits m_InputUnits;
        private EngineeringUnits m_OutputUnits;

        /// <summary>
        /// Set by BuildEventQueue and cleared when a SimulationResume event is processed.
        /// </summary>
        private bool m_ResumingSimulation;
        private double m_ResumeTime;
        #endregion
    }
}
