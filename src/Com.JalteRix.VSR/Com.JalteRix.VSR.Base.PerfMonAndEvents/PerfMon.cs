/*
 * Defines five Windows performance counter categories for the ScriptRunner service: status,
 * scripting, web API, database and connectors. Each category's constructor creates its counters
 * through AddCounter and keeps each one in a typed property, so service code can update a counter
 * without looking it up by name. Each category class also has a static Install, which builds a
 * fresh instance and hands its counter list to a PerfmonCategory to create the category, and an
 * Uninstall, which deletes the category by name. At run time one shared static instance per
 * category is reached through PerfMon's properties, and OpenCounters calls Open on all five.
 * Install registers the names and help texts written in the constructors, so renaming a counter
 * also means installing its category again.
 */
using Com.JalteRix.Util.Windows;

//
// Microsoft Performance Monitoring counters
//

namespace Com.JalteRix.VSR.Base.PerfMonAndEvents
{
    /// <summary>
    /// Holds no instance state; everything is reached through static members, so this class is the
    /// single entry point for service code that reads or updates counters.
    /// </summary>
    public class PerfMon
    {
        #region Performance Monitoring counters -- only use as read-only access by external code

        /// <summary>
        /// Counters for overall service health: entity totals, lock use, process memory,
        /// configuration storing, worker threads, and directory and local group queries.
        /// </summary>
        public class _SCRStatusCategory : EmptyCategory
        {
            /// <summary>
            /// The base constructor runs before this body, so Name already holds the category name
            /// when each counter is created with it. Install and Uninstall use the same Name, which
            /// keeps the counters and their category under one name.
            /// </summary>
            public _SCRStatusCategory()
                : base("ScriptRunner Status")
            {               
                //
                // General status counters
                //
                ActionsCount = AddCounter(new PerfmonCounterItems(Name, "# Actions", "Total number of Action instances"));
                // Every counter is created through AddCounter. The property only keeps the
                // returned reference for callers, while Install reads the full set from _Counters
                // rather than from these properties. A counter kept only in a property would
                // therefore not be part of what Install passes on.
                CredsCount = AddCounter(new PerfmonCounterItems(Name, "# UserCredentials", "Total number of UserCredential instances"));
                RolesCount = AddCounter(new PerfmonCounterItems(Name, "# RoleAssignments", "Total number of RoleAssignment instances"));
                ScriptsCount = AddCounter(new PerfmonCounterItems(Name, "# Scripts", "Total number of scripts"));
                TagsCount = AddCounter(new PerfmonCounterItems(Name, "# Tags", "Total number of Tag instances"));
                TargetsCount = AddCounter(new PerfmonCounterItems(Name, "# Targets", "Total number of Target instances"));
                // Each of the four locks (actions, entities, tags, targets) gets the same three
                // counters: an Items counter for how many holds are current, a Rate counter for
                // acquisitions per second, and a Duration counter for the average wait in seconds.
                // A new lock should follow the same three-part pattern so the groups stay
                // comparable.
                ActionsLocked = AddCounter(new PerfmonCounterItems(Name, "Lock: Actions locked", "Actions lock in use"));
                ActionsLockedRate = AddCounter(new PerfmonCounterRate(Name, "Lock: Actions locked/sec", "Actions lock used/sec"));
                ActionsLockedWaitAvg = AddCounter(new PerfmonCounterDuration(Name, "Lock: Actions wait time [sec]", "Average time, in seconds, waiting for the actions lock"));
                // The entities lock group uses "locks" in its help text because several entity
                // locks may be counted together; its counters still follow the Items, Rate and
                // Duration pattern of the other locks.
                EntitiesLocked = AddCounter(new PerfmonCounterItems(Name, "Lock: Entities locked", "Entities locks in use"));
                EntitiesLockedRate = AddCounter(new PerfmonCounterRate(Name, "Lock: Entities locked/sec", "Entities lock used/sec"));
                EntitiesLockedWaitAvg = AddCounter(new PerfmonCounterDuration(Name, "Lock: Entities wait time [sec]", "Average time, in seconds, waiting for the entities lock"));
                TagsLocked = AddCounter(new PerfmonCounterItems(Name, "Lock: Tags locked", "Tags lock in use"));
                TagsLockedRate = AddCounter(new PerfmonCounterRate(Name, "Lock: Tags locked/sec", "Tags lock used/sec"));
                TagsLockedWaitAvg = AddCounter(new PerfmonCounterDuration(Name, "Lock: Tags wait time [sec]", "Average time, in seconds, waiting for the tags lock"));
                TargetsLocked = AddCounter(new PerfmonCounterItems(Name, "Lock: Targets locked", "Targets lock in use"));
                TargetsLockedRate = AddCounter(new PerfmonCounterRate(Name, "Lock: Targets locked/sec", "Targets lock used/sec"));
                TargetsLockedWaitAvg = AddCounter(new PerfmonCounterDuration(Name, "Lock: Targets wait time [sec]", "Average time, in seconds, waiting for the targets lock"));
                // The memory counters are plain Items counters whose names promise megabytes, so
                // the caller converts before writing. For example, 268,435,456 bytes divided by
                // 1,048,576 gives a value of 256.
                ServicePrivateMemory = AddCounter(new PerfmonCounterItems(Name, "Service Private Mem [MB]", "Private memory footprint of the ScriptRunner service process, in megabytes"));
                ServiceVirtualMemory = AddCounter(new PerfmonCounterItems(Name, "Service Virtual Mem [MB]", "Virtual memory footprint of the ScriptRunner service process, in megabytes"));
                ServiceWorkingSet = AddCounter(new PerfmonCounterItems(Name, "Service Working Set [MB]", "Virtual memory footprint of the ScriptRunner service process, in megabytes"));
                // The configuration store uses three kinds of counter: an Items counter used as an
                // in-progress marker, a count of store requests still waiting, and a Duration
                // counter for recent store time in seconds.
                StoringConfiguration = AddCounter(new PerfmonCounterItems(Name, "Store config in progress", "Storing of the configuration is currently in progress"));
                StoreRequestsPending = AddCounter(new PerfmonCounterItems(Name, "Store config pending", "Total number of pending store requests for the configuration"));
                StoreConfigTimeAvg = AddCounter(new PerfmonCounterDuration(Name, "Store config time [sec]", "Time spent recently for storing the configuration"));
                // StoredConfigAge is a PerfmonElapsed counter; its name and help text describe
                // seconds since the configuration was last stored, unlike the Items counters that
                // hold a value the caller wrote.
                StoredConfigAge = AddCounter(new PerfmonElapsed(Name, "Stored config age [sec]", "Time in seconds since last time storing the configuration"));
                // The worker thread group has a running total of threads created and the number
                // currently active. It also has a PerfmonCounterUsage counter whose help text
                // describes the share of time the threads were active, not the share of threads
                // that are busy.
                WorkerThreadsCreated = AddCounter(new PerfmonCounterItems(Name, "Worker threads created", "Total number of ScriptRunner worker threads"));
                WorkerThreadsActive = AddCounter(new PerfmonCounterItems(Name, "Worker threads active", "Number of ScriptRunner worker threads that are currently active"));
                WorkerThreadsUsage = AddCounter(new PerfmonCounterUsage(Name, "Worker threads in use %", "Percentage of time the ScriptRunner worker threads were active"));
                // The same Active Directory measurement appears in two forms: an Items counter
                // holding an average in milliseconds that the caller computes and writes, and a
                // Duration counter in seconds. For example, two queries of 1,200 ms and 1,800 ms
                // give an average of 1,500 to write into ADQueryTimeAvg.
                ADQuery = AddCounter(new PerfmonCounterItems(Name, "AD query in progress", "An Active Directory query is currently in progress."));
                ADQueryTimeAvg = AddCounter(new PerfmonCounterItems(Name, "AD query time avg [ms]", "Current average time in milliseconds, spent for querying the Active Directory."));
                ADQueryTime = AddCounter(new PerfmonCounterDuration(Name, "AD query time [sec]", "Time spent recently for querying the Active Directory, in seconds."));
                // Mirrors the Active Directory group for local group queries: an in-progress
                // marker, a caller-computed average in milliseconds, and a Duration counter in
                // seconds.
                LocalGroupQuery = AddCounter(new PerfmonCounterItems(Name, "Group query in progress", "A Local Group query is currently in progress."));
                LocalGroupQueryTimeAvg = AddCounter(new PerfmonCounterItems(Name, "Group query time avg [ms]", "Current average time in milliseconds, spent for querying local groups."));
                LocalGroupQueryTime = AddCounter(new PerfmonCounterDuration(Name, "Group query time [sec]", "Time spent recently for querying local groups, in seconds."));
            }

            //
            // General status counters
            //
            public PerfmonCounterItems ActionsCount { get; private set; }
            /// <summary>
            /// Private setters leave all assignment to the constructor, which sets each property
            /// exactly once. External code can only read these references, as the region note asks.
            /// </summary>
            public PerfmonCounterItems CredsCount { get; private set; }
            public PerfmonCounterItems RolesCount { get; private set; }
            public PerfmonCounterItems ScriptsCount { get; private set; }
            public PerfmonCounterItems TagsCount { get; private set; }
            public PerfmonCounterItems TargetsCount { get; private set; }
            /// <summary>
            /// The lock properties keep the concrete counter types (Items, Rate, Duration), so
            /// callers use whichever update members each type offers without casting.
            /// </summary>
            public PerfmonCounterItems ActionsLocked { get; private set; }
            public PerfmonCounterRate ActionsLockedRate { get; private set; }
            public PerfmonCounterDuration ActionsLockedWaitAvg { get; private set; }
            public PerfmonCounterItems EntitiesLocked { get; private set; }
            public PerfmonCounterRate EntitiesLockedRate { get; private set; }
            public PerfmonCounterDuration EntitiesLockedWaitAvg { get; private set; }
            public PerfmonCounterItems TagsLocked { get; private set; }
            public PerfmonCounterRate TagsLockedRate { get; private set; }
            public PerfmonCounterDuration TagsLockedWaitAvg { get; private set; }
            public PerfmonCounterItems TargetsLocked { get; private set; }
            public PerfmonCounterRate TargetsLockedRate { get; private set; }
            public PerfmonCounterDuration TargetsLockedWaitAvg { get; private set; }
            /// <summary>
            /// The memory properties are Items counters, so their values are whatever megabyte
            /// figures the caller writes; nothing here samples the process.
            /// </summary>
            public PerfmonCounterItems ServicePrivateMemory { get; private set; }
            public PerfmonCounterItems ServiceVirtualMemory { get; private set; }
            public PerfmonCounterItems ServiceWorkingSet { get; private set; }
            public PerfmonCounterItems StoringConfiguration { get; private set; }
            public PerfmonCounterItems StoreRequestsPending { get; private set; }
            public PerfmonCounterDuration StoreConfigTimeAvg { get; private set; }
            /// <summary>
            /// StoredConfigAge is typed PerfmonElapsed, a different class from the Items and
            /// Duration counters around it, so code that updates it must use that type's members.
            /// </summary>
            public PerfmonElapsed StoredConfigAge { get; private set; }
            public PerfmonCounterItems WorkerThreadsCreated { get; private set; }
            public PerfmonCounterItems WorkerThreadsActive { get; private set; }
            /// <summary>
            /// WorkerThreadsUsage is the only PerfmonCounterUsage property in this file; the
            /// percentage counters in the other categories use PerfmonCounterPerc or
            /// PerfmonInUsePerc instead.
            /// </summary>
            public PerfmonCounterUsage WorkerThreadsUsage { get; private set; }
            public PerfmonCounterItems ADQuery { get; private set; }
            public PerfmonCounterItems ADQueryTimeAvg { get; private set; }
            public PerfmonCounterDuration ADQueryTime { get; private set; }
            public PerfmonCounterItems LocalGroupQuery { get; private set; }
            public PerfmonCounterItems LocalGroupQueryTimeAvg { get; private set; }
            public PerfmonCounterDuration LocalGroupQueryTime { get; private set; }
            
            /// <summary>
            /// Creates or recreates the category in the system from the definitions built by a
            /// fresh constructor call. The int that CreateCategory returns is passed back
            /// unchanged, so the caller decides how to treat it.
            /// </summary>
            public static int Install()
            {
                // A new instance, not the shared _SCRStatusObj, supplies the counter definitions,
                // so installing uses exactly what the constructor declares.
                _SCRStatusCategory category = new _SCRStatusCategory();

                PerfmonCategory category_item = new PerfmonCategory(true);
                // _Counters holds every counter that went through AddCounter in the constructor,
                // and the whole set is handed over in one call before the category is created.
                category_item.AddCounters(category._Counters);
                // The category is created under the same Name that every counter was built with.
                // The second argument is the category's help text shown by performance tools.
                return category_item.CreateCategory(category.Name, "Current ScriptRunner backend processing status", false);
            }

            /// <summary>
            /// Removes the category from the system by name and returns DeleteCategory's result
            /// unchanged.
            /// </summary>
            public static int Uninstall()
            {
                // An instance is built only to read Name, so the category name is written in one
                // place, the base constructor call, and Install and Uninstall cannot drift apart.
                return PerfmonCategory.DeleteCategory(new _SCRStatusCategory().Name);
            }

            /// <summary>
            /// The runtime runs this initializer once for the type, before the field is first read.
            /// Every caller of PerfMon.SCRStatus therefore gets this same object and its counter
            /// references.
            /// </summary>
            public static _SCRStatusCategory _SCRStatusObj = new _SCRStatusCategory();
        }

        //
        // ScriptRunner scripting 
        //
        public class _SCRScriptingCategory : EmptyCategory
        {
            /// <summary>
            /// Builds the scripting counters in five groups: the pool of scripting hosts, scheduled
            /// actions, the script library, action execution, and script and Active Directory
            /// queries.
            /// </summary>
            public _SCRScriptingCategory()
                : base("ScriptRunner Scripting")
            {
                //
                // Scripting Hosts
                // 
                // Counts for the poolparty of scripting hosts 
                //
                ScriptingHostCount = AddCounter(new PerfmonCounterItems(Name, "Scripting Hosts Total", "Number of available scripting host instances for parallel processing"));
                // Total and active host counts are separate Items counters, so both must be
                // updated when hosts are added to the pool or change state.
                ScriptingHostsActiveCount = AddCounter(new PerfmonCounterItems(Name, "Scripting Hosts Active", "Number of currently active scripting hosts"));
                // According to its help text this counter shows the active share of the pool. For
                // example, 3 active hosts out of 4 should read 75 percent. It is typed
                // PerfmonInUsePerc, not the PerfmonCounterPerc used elsewhere in this category.
                ScriptingHostsActivePerc = AddCounter(new PerfmonInUsePerc(Name, "Scripting Hosts Active %", "Percentage of currently active scripting hosts"));
                // Jobs wait here once every host is busy, that is, when the active count equals
                // the total. A growing value alongside 100 percent active points to a pool that is
                // too small.
                ScriptJobsQueued = AddCounter(new PerfmonCounterItems(Name, "Script Jobs Queued", "Number of queued script jobs, waiting for an available scripting host"));

                //
                // Schedule List / Action Jobs
                //

                ScheduledActions = AddCounter(new PerfmonCounterItems(Name, "Scheduled Actions", "Number of actions configured with a schedule"));
                // A Rate counter, so it reports schedule changes per second rather than a running
                // total like the Items counters around it.
                ScheduleChanges = AddCounter(new PerfmonCounterRate(Name, "Schedule Changes/sec", "Changing schedules per second"));
                // Counts only actions whose next start falls within the next five minutes; the
                // caller must recount as time passes and schedules change.
                Scheduled5Minutes = AddCounter(new PerfmonCounterItems(Name, "Scheduled next 5 Minutes", "Number of actions scheduled to the next five minutes"));
                // Holds seconds until the next scheduled start, written by the caller. For
                // example, if the next action starts at 14:02:30 and it is now 14:01:00, the value
                // is 90.
                ScheduledNext = AddCounter(new PerfmonCounterItems(Name, "Scheduled next [sec]", "Seconds to wait for the next scheduled action to start"));
                
                //
                // Script Library
                //

                ScriptLibChangeEvt = AddCounter(new PerfmonCounterItems(Name, "Scripts changed", "Number of change events from the Script Library folder"));
                // Events from the Script Library folder are split into change events and the
                // events counted here, each in its own Items counter.
                ScriptLibErrorEvt = AddCounter(new PerfmonCounterItems(Name, "Scripts bulk event", "Number of error events from the Script Library folder"));
                // ScriptLibReloadActive marks a reload in progress, and ScriptLibTriggered marks
                // that another reload has been requested, so both can be set while one reload runs
                // and the next waits.
                ScriptLibReloadActive = AddCounter(new PerfmonCounterItems(Name, "Scripts reload active", "Reload of the Script Library is currently in progress"));
                ScriptLibReloads = AddCounter(new PerfmonCounterItems(Name, "Scripts reloads", "Number of Script Library reloads since service start"));
                // Average and maximum reload times are Items counters in milliseconds that the
                // caller maintains. For example, reloads of 120, 300 and 200 ms give an average of
                // about 207 and a maximum of 300.
                ScriptLibReloadTimeAvg = AddCounter(new PerfmonCounterItems(Name, "Scripts reload time avg [ms]", "Current average time in milliseconds spent per Script Library reload operation"));
                ScriptLibReloadTimeMax = AddCounter(new PerfmonCounterItems(Name, "Scripts reload time max [ms]", "Maximum time in milliseconds spent for a Script Library reload operation"));
                ScriptLibTriggered = AddCounter(new PerfmonCounterItems(Name, "Scripts reload triggered", "Next Script Library reload has been requested"));

                //
                // Action Execution
                //

                ExecutionTotal = AddCounter(new PerfmonCounterItems(Name, "# Executed total", "Number of executed actions since service startup"));
                ExecutionInteractive = AddCounter(new PerfmonCounterItems(Name, "# Executed interactively", "Number of actions executed interactively"));
                // By its help text this is the share of interactive executions that went through
                // the delegate app. For example, 20 delegated out of 80 interactive executions
                // gives 25 percent.
                ExecutionDelegatedPerc = AddCounter(new PerfmonCounterPerc(Name, "% Executed delegated", "Percentage of actions executed interactively via Delegate App"));
                ExecutionScheduled = AddCounter(new PerfmonCounterItems(Name, "# Executed scheduled", "Number of actions executed from schedule"));
                ExecutionREST = AddCounter(new PerfmonCounterItems(Name, "# Executed via Connector", "Number of executed actions triggered from an external system via a connector (Web Service Connector, Email Ibound Connector)"));
                ExecutionStaged = AddCounter(new PerfmonCounterItems(Name, "# Executed staged", "Number of actions executed in checked-out test mode"));
                // Cancellations are counted separately; by the help text they include actions
                // stopped by a service shutdown as well as by a user.
                ExecutionCancelled = AddCounter(new PerfmonCounterItems(Name, "# Execution cancelled", "Number of actions cancelled interactively or through service shutdown"));
                                
                //
                // Script Queries
                //

                ScriptQueries = AddCounter(new PerfmonCounterItems(Name, "Script queries executed", "Total number of executed script queries." ));
                ScriptQueryErrors = AddCounter(new PerfmonCounterItems(Name, "Script query errors", "Total number of executed script queries resulting in error."));                
                // By the help text, this is the share of script queries that ran rather than being
                // answered from a cache. For example, 40 of 200 queries run gives 20 percent.
                ScriptQueryInteractivePerc = AddCounter( new PerfmonCounterPerc(Name, "Script queries interactive %", "Percentage of script queries executed interactively (non-cached)") );
                ScriptQueryRunning = AddCounter(new PerfmonCounterItems(Name, "Script query in progress", "A query script is currently running."));

                //
                // AD Queries
                //
                ADQueries = AddCounter(new PerfmonCounterItems(Name, "AD queries executed", "Total number of executed Active Directory queries."));
                ADQueryErrors = AddCounter(new PerfmonCounterItems(Name, "AD query errors", "Total number of executed Active Directory queries resulting in error."));
                ADQueryInteractivePerc = AddCounter(new PerfmonCounterPerc(Name, "AD queries interactive %", "Percentage of AD queries executed interactively (non-cached)"));                
                // "AD query in progress" is also a counter name in ScriptRunner Status. That works
                // because each counter is created with its own category's Name, so the two
                // counters belong to different categories.
                ADQueryRunning = AddCounter(new PerfmonCounterItems(Name, "AD query in progress", "An Active Directory query is currently in progress."));
            }

            /// <summary>
            /// As in the status category, setters are private, so each reference is set once by the
            /// constructor and only read afterwards.
            /// </summary>
            public PerfmonCounterItems ScriptingHostCount { get; private set; }
            public PerfmonCounterItems ScriptingHostsActiveCount { get; private set; }
            /// <summary>
            /// The pool percentage keeps its PerfmonInUsePerc type here, so callers use that
            /// class's members and not those of PerfmonCounterPerc.
            /// </summary>
            public PerfmonInUsePerc ScriptingHostsActivePerc { get; private set; }
            public PerfmonCounterItems ScriptJobsQueued { get; private set; }

            public PerfmonCounterItems ScheduledActions { get; private set; }
            public PerfmonCounterRate ScheduleChanges { get; private set; }
            public PerfmonCounterItems Scheduled5Minutes { get; private set; }
            public PerfmonCounterItems ScheduledNext { get; private set; }

            public PerfmonCounterItems ScriptLibChangeEvt { get; private set; }
            public PerfmonCounterItems ScriptLibErrorEvt { get; private set; }
            public PerfmonCounterItems ScriptLibReloadActive { get; private set; }
            public PerfmonCounterItems ScriptLibReloads { get; private set; }
            public PerfmonCounterItems ScriptLibReloadTimeAvg { get; private set; }
            public PerfmonCounterItems ScriptLibReloadTimeMax { get; private set; }
            public PerfmonCounterItems ScriptLibTriggered { get; private set; }

            public PerfmonCounterItems ExecutionTotal { get; private set; }
            public PerfmonCounterItems ExecutionInteractive { get; private set; }
            /// <summary>
            /// The three PerfmonCounterPerc properties in this category cover delegated executions,
            /// interactive script queries and interactive Active Directory queries.
            /// </summary>
            public PerfmonCounterPerc ExecutionDelegatedPerc { get; private set; }
            public PerfmonCounterItems ExecutionScheduled { get; private set; }
            public PerfmonCounterItems ExecutionREST { get; private set; }
            public PerfmonCounterItems ExecutionStaged { get; private set; }
            public PerfmonCounterItems ExecutionCancelled { get; private set; }
           
            public PerfmonCounterItems ScriptQueries { get; private set; }
            public PerfmonCounterItems ScriptQueryErrors { get; private set; }
            public PerfmonCounterPerc ScriptQueryInteractivePerc { get; private set; }
            public PerfmonCounterItems ScriptQueryRunning { get; private set; }

            public PerfmonCounterItems ADQueries { get; private set; }
            public PerfmonCounterItems ADQueryErrors { get; private set; }
            public PerfmonCounterPerc ADQueryInteractivePerc { get; private set; }
            public PerfmonCounterItems ADQueryRunning { get; private set; }

            /// <summary>
            /// Installs the scripting category from a fresh instance's counter list, in the same
            /// way as the status category, and returns CreateCategory's result.
            /// </summary>
            public static int Install()
            {
                _SCRScriptingCategory category = new _SCRScriptingCategory();

                PerfmonCategory category_item = new PerfmonCategory(true);
                category_item.AddCounters(category._Counters);
                // The category's help text is passed here; the counter names and help texts come
                // from the constructor.
                return category_item.CreateCategory(category.Name, "Current ScriptRunner backend processing status", false);
            }

            public static int Uninstall()
            {
                // Deletes by the name set in the constructor's base call, so only the name in that
                // base call has to change to rename the category.
                return PerfmonCategory.DeleteCategory(new _SCRScriptingCategory().Name);
            }

            /// <summary>
            /// A single shared scripting instance, created once per type and returned by
            /// PerfMon.SCRScripting.
            /// </summary>
            public static _SCRScriptingCategory _SCRScriptingObj = new _SCRScriptingCategory();
        }

        //
        // ScriptRunner web API
        //
        public class _SCRWebAPICategory : EmptyCategory
        {
            /// <summary>
            /// Builds the REST interface counters in three groups: user contexts and requests,
            /// requestor role caching, and the time since the service last restarted.
            /// </summary>
            public _SCRWebAPICategory() : base("ScriptRunner WebAPI")
            {
                #region Performance Monitoring counters
                //
                // Service general status groups 
                //

                CurrentUserCount = AddCounter(new PerfmonCounterItems(Name, "# Current Users", "Number of cached user contexts"));

                //
                // Request-based status group
                //

                RequestCount = AddCounter(new PerfmonCounterItems(Name, "Requests", "Total number of REST requests"));
                // RequestCount is a running total of requests, while RequestRate reports requests
                // per second and ActiveRequests reports how many are in flight, so a single
                // request affects all three.
                RequestRate = AddCounter(new PerfmonCounterRate(Name, "Requests/sec", "REST requests per second"));
                ActiveRequests = AddCounter(new PerfmonCounterItems(Name, "Active Requests", "Number of currently active REST requests"));
                // A Duration counter for how long a request stays active, unlike the millisecond
                // response-time counters below, which are Items counters written by the caller.
                ActiveRequestTimeAvg = AddCounter(new PerfmonCounterDuration(Name, "Active Request Time", "Average time a REST request was active"));
                DeniedRequestCount = AddCounter(new PerfmonCounterItems(Name, "Denied requests", "REST requests with Access Denied response"));
                // By the help text this is denied requests as a share of all requests. For
                // example, 5 denied out of 200 gives 2.5 percent.
                DeniedRequestsPerc = AddCounter(new PerfmonCounterPerc(Name, "Denied requests %", "Percentage of REST requests with Access Denied response"));
                FailedRequestCount = AddCounter(new PerfmonCounterItems(Name, "Failed requests", "Failed REST requests"));
                // Failed requests have their own count and percentage, separate from denied ones,
                // so a request should be counted in only the group that matches how it ended.
                FailedRequestsPerc = AddCounter(new PerfmonCounterPerc(Name, "Failed requests %", "Percentage of failed REST requests"));
                // For time and size there are three counters each: last, maximum since start and
                // current average, all written by the caller in the stated unit. For example, a
                // 3,072-byte response is written as 3 kb.
                ResponseTime = AddCounter(new PerfmonCounterItems(Name, "Response time [ms]", "Last recent response time in milliseconds"));
                ResponseTimeMax = AddCounter( new PerfmonCounterItems(Name, "Response time max [ms]", "Maximum response time in milliseconds, since service startup"));
                ResponseTimeAvg = AddCounter(new PerfmonCounterItems(Name, "Response time avg [ms]", "Current average response time in milliseconds"));
                ResponseSize = AddCounter(new PerfmonCounterItems(Name, "Response size [kb]", "Last recent response size in kilobytes"));
                ResponseSizeMax = AddCounter(new PerfmonCounterItems(Name, "Response size max [kb]", "Maximum response size in kilobytes, since service startup"));
                ResponseSizeAvg = AddCounter(new PerfmonCounterItems(Name, "Response size avg [kb]", "Current average response size in kilobytes"));

                //
                // Requestor roles
                //

                RoleCacheCount = AddCounter(new PerfmonCounterItems(Name, "Role assignments cached", "Number of cached requestor roles."));
                // Role cache hits and misses are counted separately, and the miss percentage
                // relates them. For example, 30 hits and 10 misses give 10 out of 40, or 25
                // percent.
                RoleCacheHitsCount = AddCounter(new PerfmonCounterItems(Name, "Role cache hits", "Number of role cache hits."));
                RoleCacheMissesCount = AddCounter(new PerfmonCounterItems(Name, "Role cache misses", "Number of role cache misses."));
                RoleCacheMissesPerc = AddCounter(new PerfmonCounterPerc(Name, "Role cache misses %", "Percentage of role cache misses."));
                // The average role detection time is an Items counter in milliseconds that the
                // caller keeps up to date.
                RoleDetectionAvg = AddCounter(new PerfmonCounterItems(Name, "Role detection time avg [ms]", "Current average time required to detect a requestor's role properties."));

                //
                // Service general status
                //
                ServiceLastRestart = AddCounter(new PerfmonElapsed(Name, "Service last restart [sec]", "REST service was restarted the given number of seconds ago."));

                #endregion
            }

            /// <summary>
            /// Setters are private, so each counter reference is fixed once the constructor has
            /// run.
            /// </summary>
            public PerfmonCounterItems CurrentUserCount { get; private set; }
            public PerfmonCounterItems RequestCount { get; private set; }
            public PerfmonCounterRate RequestRate { get; private set; }
            public PerfmonCounterItems ActiveRequests { get; private set; }
            public PerfmonCounterDuration ActiveRequestTimeAvg { get; private set; }
            public PerfmonCounterItems DeniedRequestCount { get; private set; }
            public PerfmonCounterPerc DeniedRequestsPerc { get; private set; }
            public PerfmonCounterItems FailedRequestCount { get; private set; }
            public PerfmonCounterPerc FailedRequestsPerc { get; private set; }
            public PerfmonCounterItems ResponseTime { get; private set; }
            public PerfmonCounterItems ResponseTimeMax { get; private set; }
            public PerfmonCounterItems ResponseTimeAvg { get; private set; }
            public PerfmonCounterItems ResponseSize { get; private set; }
            public PerfmonCounterItems ResponseSizeMax { get; private set; }
            public PerfmonCounterItems ResponseSizeAvg { get; private set; }
            public PerfmonCounterItems RoleCacheCount { get; private set; }
            public PerfmonCounterItems RoleCacheHitsCount { get; private set; }
            public PerfmonCounterItems RoleCacheMissesCount { get; private set; }
            public PerfmonCounterPerc RoleCacheMissesPerc { get; private set; }
            public PerfmonCounterItems RoleDetectionAvg { get; private set; }
            /// <summary>
            /// ServiceLastRestart is the only PerfmonElapsed counter in this category.
            /// </summary>
            public PerfmonElapsed ServiceLastRestart { get; private set; }

            /// <summary>
            /// Installs the web API category from a fresh instance and returns CreateCategory's
            /// result.
            /// </summary>
            public static int Install()
            {
                _SCRWebAPICategory category = new _SCRWebAPICategory();

                PerfmonCategory category_item = new PerfmonCategory(true);
                category_item.AddCounters(category._Counters);
                // The help text for the REST category is passed here and shown by performance
                // tools.
                return category_item.CreateCategory(category.Name, "ScriptRunner REST interface counters", false);
            }

            public static int Uninstall()
            {
                // Deletes the category under the name from the base constructor call.
                return PerfmonCategory.DeleteCategory(new _SCRWebAPICategory().Name);
            }

            /// <summary>
            /// The shared web API instance, created once per type and returned by
            /// PerfMon.SCRWebAPI.
            /// </summary>
            public static _SCRWebAPICategory _SCRWebAPIObj = new _SCRWebAPICategory();
        }

        //
        // ScriptRunner Database Access
        //
        public class _SCRDatabaseCategory : EmptyCategory
        {
            /// <summary>
            /// Builds database counters in three groups: local database access and cleanup, local
            /// database shrinking, and export to an external database.
            /// </summary>
            public _SCRDatabaseCategory() : base("ScriptRunner Database")
            {
                #region Performance Monitoring counters
                //
                // Access state and traffic
                //

                LocalDbActive = AddCounter(new PerfmonCounterItems(Name, "# Active connections", "Number of active service connections to the local database."));
                // Three entry counters cover different spans: added since the last cleanup, added
                // since the service restarted, and total entries now in the database. After a
                // cleanup, only the first restarts from zero while the total drops by the number
                // of items removed.
                LocalDbCleanupAddedSinceLast = AddCounter(new PerfmonCounterItems(Name, "# Added since cleanup", "Number of added action reports to the local database, since last database cleanup."));
                LocalDbAddSinceRestart = AddCounter(new PerfmonCounterItems(Name, "# Entries added", "Number of added action reports to the local database, since service restart."));
                LocalDbEntries = AddCounter(new PerfmonCounterItems(Name, "# Total Entries", "Number of action reports in the local database."));
                // Write time is kept as the last value and an average, both in milliseconds and
                // written by the caller.
                LocalDbWriteTime = AddCounter(new PerfmonCounterItems(Name, "Connection time [ms]", "Duration of the last database write operation."));
                LocalDbWriteTimeAvg = AddCounter(new PerfmonCounterItems(Name, "Connection time avg [ms]", "Average duration of a database write operation."));
                // Cleanup counters include elapsed seconds since the last run, items removed since
                // restart, and the last and average run time in milliseconds.
                LocalDbCleanupLastRun = AddCounter(new PerfmonElapsed(Name, "Cleanup: Last run [sec]", "Time elapsed since last execution of cleanup."));
                LocalDbCleanupItems = AddCounter(new PerfmonCounterItems(Name, "Cleanup: # removed items", "Number of removed items since service restart."));
                LocalDbCleanupTime = AddCounter(new PerfmonCounterItems(Name, "Cleanup: Duration last run [ms]", "Duration of the last excution of cleanup."));
                LocalDbCleanupTimeAvg = AddCounter(new PerfmonCounterItems(Name, "Cleanup: Duration avg [ms]", "Average duration of the execution of cleanups."));

                //
                // Local database shrinking
                //

                LocalDbCompactActive = AddCounter(new PerfmonCounterItems(Name, "ShrinkDb: Active", "Database shrink is currently executing."));
                LocalDbCompactCount = AddCounter(new PerfmonCounterItems(Name, "ShrinkDb: # executions", "Number of database shrinks executed since last service restart."));
                LocalDbCompactItems = AddCounter(new PerfmonCounterItems(Name, "ShrinkDb: # removed items", "Number of removed items since last restart."));
                // An elapsed counter; by its help text it measures seconds since the last shrink
                // within the current service run.
                LocalDbLastCompact = AddCounter(new PerfmonElapsed(Name, "ShrinkDb: Last run [sec]", "Time elapsed since last run (since service restart)."));
                LocalDbCompactTime = AddCounter(new PerfmonCounterItems(Name, "ShrinkDb: Duration last run [ms]", "Duration of the last database shrink operation."));
                LocalDbCompactTimeAvg = AddCounter(new PerfmonCounterItems(Name, "ShrinkDb: Duration avg [ms]", "Average duration of the database shrink operations."));

                //
                // Export interface
                //

                ExternalDbIsOpened = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # Active connections", "Number of open connections to the external database."));
                ExternalDbAdded = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # Added", "Number of action reports added to the external database since service restart."));
                ExternalDbErrors = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # DB Errors", "Number of errors connecting to the external database, since service restart."));
                // The help text points operators to Windows event log entries with ID 49 for the
                // details of each failed export.
                ExternalDbExportFailed = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # Export Failed", "Number of action reports that failed to export to the external database, due to database connectivity and local queueing issues, since service restart. See Windows Eventlog (Event ID 49) for details."));
                // ExternalDbQueued counts reports still waiting for the external database. Each
                // one should later show up as added or as failed to export.
                ExternalDbQueued = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # Queued", "Number of queued action reports waiting for the external database."));
                ExternalDbRetries = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # Retries", "Number of export retries, due to database connectivity issues, since service restart."));
                ExternalDbTotal = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: # Total", "Total number of action reports available in the external database."));
                ExternalDbWriteTime = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: Connection time [ms]", "Duration of the last external database connection."));
                ExternalDbWriteTimeAvg = AddCounter(new PerfmonCounterItems(Name, "Ext_Db: Connection time avg [ms]", "Average duration of an external database connection."));
                // By its help text, this counter shows the share of added exports that succeeded
                // only after connectivity problems. For example, 5 delayed out of 50 added gives
                // 10 percent.
                ExternalDbDeferredPerc = AddCounter(new PerfmonCounterPerc(Name, "Ext_Db: Deferred %", "Percentage of successful exports ('Ext_Db: # Added') after temporary database connectivity issues, since service restart."));
                #endregion
            }

            /// <summary>
            /// Unlike the first three categories, these setters are public. The region note still
            /// asks external code to treat the references as read-only and to update the counters,
            /// not replace them.
            /// </summary>
            public PerfmonCounterItems LocalDbEntries { get; set; }
            public PerfmonCounterItems LocalDbActive { get; set; }
            public PerfmonCounterItems LocalDbAddSinceRestart { get; set; }
            public PerfmonCounterItems LocalDbCleanupAddedSinceLast { get; set; }
            public PerfmonCounterItems LocalDbCleanupItems { get; set; }
            public PerfmonCounterItems LocalDbCleanupTime { get; set; }
            public PerfmonCounterItems LocalDbCleanupTimeAvg { get; set; }
            public PerfmonElapsed LocalDbCleanupLastRun { get; set; }
            public PerfmonCounterItems LocalDbWriteTime { get; set; }
            public PerfmonCounterItems LocalDbWriteTimeAvg { get; set; }

            public PerfmonCounterItems LocalDbCompactActive { get; set; }
            public PerfmonCounterItems LocalDbCompactCount { get; set; }
            public PerfmonCounterItems LocalDbCompactItems { get; set; }
            public PerfmonElapsed LocalDbLastCompact { get; set; }
            public PerfmonCounterItems LocalDbCompactTime { get; set; }
            public PerfmonCounterItems LocalDbCompactTimeAvg { get; set; }

            /// <summary>
            /// The external export properties keep their Items type, except ExternalDbDeferredPerc,
            /// which is a PerfmonCounterPerc.
            /// </summary>
            public PerfmonCounterItems ExternalDbIsOpened { get; set; }
            public PerfmonCounterItems ExternalDbAdded { get; set; }
            public PerfmonCounterItems ExternalDbErrors { get; set; }
            public PerfmonCounterItems ExternalDbExportFailed { get; set; }
            public PerfmonCounterItems ExternalDbQueued { get; set; }
            public PerfmonCounterItems ExternalDbRetries { get; set; }
            public PerfmonCounterItems ExternalDbTotal { get; set; }
            
            public PerfmonCounterItems ExternalDbWriteTime { get; set; }
            public PerfmonCounterItems ExternalDbWriteTimeAvg { get; set; }
            public PerfmonCounterPerc ExternalDbDeferredPerc { get; set; }
          
            /// <summary>
            /// Installs the database category from a fresh instance's counters and returns
            /// CreateCategory's result.
            /// </summary>
            public static int Install()
            {
                _SCRDatabaseCategory category = new _SCRDatabaseCategory();

                PerfmonCategory category_item = new PerfmonCategory(true);
                category_item.AddCounters(category._Counters);
                // The help text for the database category is passed here.
                return category_item.CreateCategory(category.Name, "ScriptRunner Database counters", false);
            }

            public static int Uninstall()
            {
                // Deletes the category under the name set in the constructor's base call.
                return PerfmonCategory.DeleteCategory(new _SCRDatabaseCategory().Name);
            }

            /// <summary>
            /// The shared database instance, returned by PerfMon.SCRDatabase.
            /// </summary>
            public static _SCRDatabaseCategory _SCRDatabaseObj = new _SCRDatabaseCategory();
        }

        //
        // ScriptRunner Connectors
        //
        public class _SCRConnectorsCategory : EmptyCategory
        {
            /// <summary>
            /// Builds counters for the email connectors: inbound processing and its IMAP
            /// connection, then outbound notifications and their SMTP connection.
            /// </summary>
            public _SCRConnectorsCategory() : base("ScriptRunner Connectors")
            {
                #region Performance Monitoring counters

                //
                // EmailIn;
                //
                EInActions = AddCounter(new PerfmonCounterItems(Name, "EmailIn: # Actions triggered", "Total number of processed emails that successfully triggered an action."));
                // Checked and processed emails are counted separately from their outcome. A
                // processed email should end in either the triggered-actions count or the rejected
                // count.
                EInChecked = AddCounter(new PerfmonCounterItems(Name, "EmailIn: # Emails checked", "Total number of emails checked by the Email Inbound Connector."));
                EInProcessed = AddCounter(new PerfmonCounterItems(Name, "EmailIn: # Emails processed", "Total number of emails processed by the Email Inbound Connector."));
                EInRejected = AddCounter(new PerfmonCounterItems(Name, "EmailIn: # Emails rejected", "Total number of processed emails that failed to trigger an action, and had to be rejected. Check the Windows Eventlog for the reason."));
                // Despite the "#" in its name, this is a percentage counter. For example, 2
                // rejected out of 20 processed gives 10 percent.
                EInRejectedPerc = AddCounter(new PerfmonCounterPerc(Name, "EmailIn: # Emails rejected %", "Percentage of processed emails that failed to trigger an action, and had to be rejected."));
                // EInIsActive and EOutIsActive are Items counters used to show whether a connector
                // is on or off.
                EInIsActive = AddCounter(new PerfmonCounterItems(Name, "EmailIn: Active", "Email Inbound Connector is ON/OFF."));
                EInInFolder = AddCounter(new PerfmonCounterItems(Name, "EmailIn: InFolder emails", "Number of emails currently detected in the configured IMAP in-folder, waiting to be checked."));
                // EInInFolder counts emails seen in the IMAP folder and not yet checked, while
                // EInPending counts received emails whose triggered action has not yet run.
                EInPending = AddCounter(new PerfmonCounterItems(Name, "EmailIn: Pending", "Current number of received emails queued while execution of the triggered action is still pending."));

                // IMAP counters cover current connections, whether a connection is idle waiting on
                // the host, total errors, and the current run of retries.
                ImapIsConnected = AddCounter(new PerfmonCounterItems(Name, "IMAP Connected", "Current IMAP connections to the IMAP host."));
                ImapIsIdle = AddCounter(new PerfmonCounterItems(Name, "IMAP Connected Idle", "IMAP connection is waiting for input from the IMAP host (IDLE/NoOp)."));
                ImapErrors = AddCounter(new PerfmonCounterItems(Name, "IMAP Errors", "Total number of IMAP errors received by the Email Inbound Connector."));
                // By its help text this is the current retry count after repeated connection
                // errors, not a lifetime total.
                ImapRetries = AddCounter(new PerfmonCounterItems(Name, "IMAP Retries", "Current number of retries after subsequent errors connecting to the configured IMAP host."));

                //
                // EmailOut
                //
                EOutProcessed = AddCounter(new PerfmonCounterItems(Name, "EmailOut: # Emails Sent", "Total number of notification emails sent by the Email Notification Connector."));
                // The outbound counters separate notifications created from emails actually sent,
                // so the two can differ while sending is delayed or failing.
                EOutRequested = AddCounter(new PerfmonCounterItems(Name, "EmailOut: # Requested", "Total number of notifications created by the Email Notification Connector."));
                EOutIsActive = AddCounter(new PerfmonCounterItems(Name, "EmailOut: Active", "Email Notification Connector is ON/OFF."));

                // The SMTP counters follow the IMAP layout without the idle marker: current
                // connections, total errors, and current retries.
                SmtpIsConnected = AddCounter(new PerfmonCounterItems(Name, "SMTP Connected", "SMTP connections currently active."));
                SmtpErrors = AddCounter(new PerfmonCounterItems(Name, "SMTP Errors", "Total number of SMTP errors received by the Email Notification Connector."));
                SmtpRetries = AddCounter(new PerfmonCounterItems(Name, "SMTP Retries", "Current number of retries after subsequent errors connecting to the configured SMTP host."));

                #endregion
            }

            /// <summary>
            /// Setters are public here too; by the region note, external code only reads these
            /// references.
            /// </summary>
            public PerfmonCounterItems EInActions { get; set; }
            public PerfmonCounterItems EInChecked { get; set; }
            public PerfmonCounterItems EInProcessed { get; set; }
            public PerfmonCounterItems EInRejected { get; set; }
            public PerfmonCounterPerc EInRejectedPerc { get; set; }
            public PerfmonCounterItems EInIsActive { get; set; }
            public PerfmonCounterItems EInInFolder { get; set; }
            public PerfmonCounterItems EInPending { get; set; }
            public PerfmonCounterItems ImapIsConnected { get; set; }
            public PerfmonCounterItems ImapIsIdle { get; set; }
            public PerfmonCounterItems ImapErrors { get; set; }
            public PerfmonCounterItems ImapRetries { get; set; }
            
            public PerfmonCounterItems EOutProcessed { get; set; }
            public PerfmonCounterItems EOutRequested { get; set; }
            public PerfmonCounterItems EOutIsActive { get; set; }
            public PerfmonCounterItems SmtpIsConnected { get; set; }
            public PerfmonCounterItems SmtpErrors { get; set; }
            public PerfmonCounterItems SmtpRetries { get; set; }
          
            /// <summary>
            /// Installs the connectors category from a fresh instance's counters and returns
            /// CreateCategory's result.
            /// </summary>
            public static int Install()
            {
                _SCRConnectorsCategory category = new _SCRConnectorsCategory();

                PerfmonCategory category_item = new PerfmonCategory(true);
                category_item.AddCounters(category._Counters);
                // The help text for the connectors category is passed here.
                return category_item.CreateCategory(category.Name, "ScriptRunner Connectors counters", false);
            }

            public static int Uninstall()
            {
                // Deletes the category under the name set in the constructor's base call.
                return PerfmonCategory.DeleteCategory(new _SCRConnectorsCategory().Name);
            }

            /// <summary>
            /// The shared connectors instance, returned by PerfMon.SCRConnectors.
            /// </summary>
            public static _SCRConnectorsCategory _SCRConnectorsObj = new _SCRConnectorsCategory();
        }
        #endregion

        /// <summary>
        /// Returns the shared status instance; repeated reads return the same object, so counter
        /// references taken from it stay valid.
        /// </summary>
        public static _SCRStatusCategory SCRStatus
        {
            get { return _SCRStatusCategory._SCRStatusObj; }
        }

        /// <summary>
        /// Returns the shared scripting instance.
        /// </summary>
        public static _SCRScriptingCategory SCRScripting
        {
            get { return _SCRScriptingCategory._SCRScriptingObj; }
        }

        /// <summary>
        /// Returns the shared web API instance.
        /// </summary>
        public static _SCRWebAPICategory SCRWebAPI
        {
            get { return _SCRWebAPICategory._SCRWebAPIObj; }
        }

        /// <summary>
        /// Returns the shared database instance.
        /// </summary>
        public static _SCRDatabaseCategory SCRDatabase
        {
            get { return _SCRDatabaseCategory._SCRDatabaseObj; }
        }

        /// <summary>
        /// Returns the shared connectors instance.
        /// </summary>
        public static _SCRConnectorsCategory SCRConnectors
        {
            get { return _SCRConnectorsCategory._SCRConnectorsObj; }
        }
        
        /// <summary>
        /// Calls Open on each shared category instance and returns the sum of their int results;
        /// the meaning of that total comes from Open.
        /// </summary>
        public static int OpenCounters()
        {
            // C# evaluates the operands of + from left to right with no short-circuit, so the five
            // categories open in the listed order and every Open runs even after an earlier one
            // returns an unexpected value.
            return
                // ScriptRunner status
                SCRStatus.Open() +

                // ScriptRunner scripting
                SCRScripting.Open() +

                // ScriptRunner WebAPI
                SCRWebAPI.Open() +

                // ScriptRunner Database
                SCRDatabase.Open() +

                // ScriptRunner Connectors
                SCRConnectors.Open();
        }

    }
}
