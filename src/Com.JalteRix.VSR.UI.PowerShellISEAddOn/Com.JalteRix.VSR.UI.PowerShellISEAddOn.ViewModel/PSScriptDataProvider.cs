/*
 * Keeps the PowerShell ISE add-on's script list in step with a backend. Requests go through a
 * RestClient that shares a DataMgr with this class, and each request returns an error string in
 * which null or empty means success. Callbacks then copy what DataMgr holds into PSScriptWrapper
 * and ScriptContentViewModel instances and raise change notifications. Actions on single scripts
 * are announced through property names built from a prefix and the script ID. A counter of running
 * requests drives IsLoading and whether Refresh can run. Initialization loads app stats first,
 * then scripts, tags and teams together, and it is retried by Refresh until it succeeds.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;
using Com.JalteRix.VSR.UI.PowerShellISEAddOn.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    public class PSScriptDataProvider : BaseViewModel
    {
        /// <summary>
        /// UploadNewScript adds this tag and UPLOAD_TAG to the comma-separated tag list of every
        /// new upload that lacks them.
        /// </summary>
        public static readonly string DEV_TAG    = "_DEV_";
        public static readonly string UPLOAD_TAG = "_UPLOAD_";

        /// <summary>
        /// Each of these prefixes is joined to a script ID to form a PropertyChanged name; for
        /// example, "View" with ID 42 gives "View42". Listeners split the name to learn which
        /// script an action finished for.
        /// </summary>
        internal static readonly string PropertyView     = "View";
        internal static readonly string PropertySubmit   = "Submit";
        internal static readonly string PropertyCheckin  = "Checkin";
        internal static readonly string PropertyCheckout = "Checkout";
        internal static readonly string PropertyUnlock   = "Unlock";
        internal static readonly string PropertyData     = "Data"; // See ScriptContentViewModel

        private static readonly string ModuleName   = "ISEScriptRunner";
        private static readonly string Company      = "JalteRix";
        private static        string AssemblyName   => typeof(PSScriptDataProvider).Assembly.GetName().Name;
        /// <summary>
        /// SpecialFolderOption.Create makes the application data folder if it is not there yet.
        /// </summary>
        private static        string AppDataDir     => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
        /// <summary>
        /// Resolves to &lt;AppData&gt;/JalteRix/ISEScriptRunner/Scripts and creates the folder on
        /// every read if it is missing, so callers can write files there at once.
        /// </summary>
        public static        string ScriptDir {
            get {
                string dir = Path.Combine(AppDataDir, Company, ModuleName, "Scripts");
                // make sure DIR exists
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// OnUpdatedScripts rebuilds this list from _DataMgr.Values, and UpdatePSScriptVM patches
        /// single entries by ID.
        /// </summary>
        public ObservableCollection<PSScriptWrapper>  PSScripts   { get; private set; }
        /// <summary>
        /// Holds at most one view model per script ID, because UpdateScriptContentVM reuses an
        /// existing entry before it creates a new one.
        /// </summary>
        public ObservableCollection<ScriptContentViewModel> PSContentVMs { get; private set; }

        public string CurrentUserDisplayName { get; private set; }
        /// <summary>
        /// Cuts the display name at its first '('. For example, "jdoe(Admin)" gives "jdoe". If
        /// there is no '(', or it is the first character, the whole name is returned; a null or
        /// empty display name gives an empty string.
        /// </summary>
        public string CurrentUser {
            get {
                string user = string.Empty;
                if (!string.IsNullOrEmpty(CurrentUserDisplayName))
                {
                    int pos = CurrentUserDisplayName.IndexOf('(');
                    if (pos > 0) user = CurrentUserDisplayName.Substring(0, pos);
                    else user = CurrentUserDisplayName;
                }
                return user;
            }
        }
        public string CurrentUserAccounts { get; private set; }
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// True while at least one request counted by IncRequestCounter has not yet reached
        /// DecRequestCounter.
        /// </summary>
        public bool IsLoading { get { return !CanRefresh(); } }
        public bool IsSuperAdmin { get; private set; }
        public bool HasConnection { get; private set; }
        public string ErrorMessage { get; private set; }
        private DataMgr _DataMgr;
        private RestClient _HttpClient;
        /// <summary>
        /// Changed only through Interlocked in IncRequestCounter and DecRequestCounter, so requests
        /// that overlap on thread-pool threads count correctly.
        /// </summary>
        private int _runningRequestsCounter;

        public PSScriptDataProvider()
        {
            IsInitialized = false;
            PSScripts      = new ObservableCollection<PSScriptWrapper>();
            PSContentVMs   = new ObservableCollection<ScriptContentViewModel>();
            CheckoutCommand = new DelegateCommand<object>(OnClickedCheckout, CanCheckout);
            CheckinCommand  = new DelegateCommand<object>(OnClickedCheckin, CanCheckin);
            // The async lambda lets the command start a reload; CanRefresh blocks it while any
            // request is still running.
            RefreshCommand  = new DelegateCommand<object>(async obj => await UpdatePsScriptVMsAsync(obj), CanRefresh);
            UnlockCommand   = new DelegateCommand<object>(OnClickedUnlock, CanUnlock);
            ViewCommand     = new DelegateCommand<object>(OnClickedView, CanView);
            // InitAsync is started without being awaited. The continuation sets IsInitialized and
            // calls OnInitialized only on success, and it may run on a thread-pool thread. On
            // failure IsInitialized stays false, so the next Refresh runs InitAsync again through
            // UpdatePsScriptVMsAsync.
            InitAsync(OnRequestDone).ContinueWith(x => { if (x.IsCompleted && x.Result) { IsInitialized = true; OnInitialized(string.Empty); } });
        }

        /// <summary>
        /// Only used for DesignTime Mockup
        /// </summary>
        protected PSScriptDataProvider(bool isMockup)
        {
            // This constructor creates no DataMgr or RestClient and attaches no handler, so
            // _DataMgr and _HttpClient stay null and nothing here reaches the backend.
            ClientModel.Generated.Register(true);
            PSScripts = new ObservableCollection<PSScriptWrapper>();
            PSContentVMs = new ObservableCollection<ScriptContentViewModel>();
            IsInitialized = true;
        }

        /// <summary>
        /// Handles "Data&lt;id&gt;" notifications raised on this object. The ID is parsed from the
        /// suffix, so "Data42" gives 42, and that content view model's bytes are copied into
        /// _DataMgr.Content. Clone gives the cache its own array, so later edits to vm.Data do not
        /// change it.
        /// </summary>
        private void PSScriptDataProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            long id;
            if (e.PropertyName.StartsWith(PropertyData))
            {
                string strId = e.PropertyName.Substring(PropertyData.Length);
                id = Convert.ToInt64(strId);

                var vm = PSContentVMs.FirstOrDefault(x => x.ID == id);

                _DataMgr.Content[id] = vm.Data.Clone() as byte[];
            }
        }

        #region COMMANDS
        public DelegateCommand<object> CheckoutCommand { get; protected set; }
        public DelegateCommand<object> CheckinCommand { get; protected set; }
        public DelegateCommand<object> RefreshCommand { get; protected set; }
        public DelegateCommand<object> UnlockCommand { get; protected set; }
        public DelegateCommand<object> ViewCommand { get; protected set; }
        #endregion

        /// <summary>
        /// Lazy query, run only when enumerated. It matches lock owners against CurrentUser
        /// ignoring case, and it reads PSScripts, so it returns nothing until OnUpdatedScripts has
        /// filled the list.
        /// </summary>
        public IEnumerable<long> GetMyLockedScriptIDs() { return PSScripts.Where(x => x.RT_Locked == true && string.Equals(x.RT_LockOwner, CurrentUser, StringComparison.OrdinalIgnoreCase)).Select(x => x.ID); }

        /// <summary>
        /// Runs on the UI dispatcher, because callbacks from background requests call this.
        /// RefreshCommand is left out because the request counter updates it. Being async void,
        /// callers cannot await it.
        /// </summary>
        public async void RaiseCanExecuteChanged()
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ViewCommand.RaiseCanExecuteChanged();
                UnlockCommand.RaiseCanExecuteChanged();
                CheckinCommand.RaiseCanExecuteChanged();
                CheckoutCommand.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription across repeated
        /// init attempts, and on a retry the existing _DataMgr and _HttpClient are reused. If the
        /// app stats request fails, the other loads are skipped and false is returned.
        /// </summary>
        private async Task<bool> InitAsync(Action<string> callback)
        {
            ClientModel.Generated.Register(true);
            PropertyChanged -= PSScriptDataProvider_PropertyChanged; // removes handler if currently attached
            PropertyChanged += PSScriptDataProvider_PropertyChanged;// add handler
            var baseUrl = Properties.Settings.Default.BackendURI;
            if (_DataMgr == null) _DataMgr = new DataMgr();
            if (_HttpClient == null) _HttpClient = new RestClient(baseUrl, _DataMgr);
            var appInitOK = await GetAppStatsAsync(callback);
            if (appInitOK)
            {
                // The three loads run at the same time, and initialization succeeds only if every
                // one of them reports no error.
                var allTasks = new List<Task<bool>>{
                    ReloadPSScriptsAsync(callback),
                    GetTagItemsAsync(callback),
                    GetTeamsAsync(callback)
                };
                bool[] result = await Task.WhenAll(allTasks);
                appInitOK = result.All(x => x);
            }
            return appInitOK;
        }

        #region Requests
        private async Task IncRequestCounter()
        {
            // Only the change from 0 to 1 sends a notification. For example, with two overlapping
            // requests the count goes 1, 2, then 1, 0, so IsLoading changes once when work starts
            // and once when all of it has finished.
            if (Interlocked.Increment(ref _runningRequestsCounter) == 1)
            {
                await Application.Current.Dispatcher.InvokeAsync(() => { this.RaisePropertyChanged(() => IsLoading); RefreshCommand.RaiseCanExecuteChanged(); });
            }
        }
        private async Task DecRequestCounter(string response)
        {
            if (Interlocked.Decrement(ref _runningRequestsCounter) == 0)
            {
                await Application.Current.Dispatcher.InvokeAsync(() => { this.RaisePropertyChanged(() => IsLoading); RefreshCommand.RaiseCanExecuteChanged(); });
            }
        }

        private async Task GetScriptContentAsync(long id, Action<long, string> callback)
        {
            // ConfigureAwait(false) lets the rest of the method, the callback included, continue
            // on a thread-pool thread. Callbacks that touch UI-bound collections must go through
            // the dispatcher themselves, as OnUpdatedScripts does. Every request helper lowers the
            // counter before calling back, so CanRefresh is already true inside the callback.
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.GetPsScriptContentAsync(id);
            await DecRequestCounter(errorMsg);
            callback.Invoke(id, errorMsg);
        }

        /// <summary>
        /// Works like GetScriptContentAsync, but when there is no error it also raises
        /// UploadSucceeded, with null event args, after the callback.
        /// </summary>
        private async Task GetUploadedScriptContentAsync(long id, Action<long, string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.GetPsScriptContentAsync(id);
            await DecRequestCounter(errorMsg);
            bool succeed = string.IsNullOrEmpty(errorMsg);
            callback.Invoke(id, errorMsg);
            if (succeed)
                UploadSucceeded?.Invoke(this, null);
        }

        /// <summary>
        /// A public delegate field rather than an event, so subscribers attach to it directly;
        /// GetUploadedScriptContentAsync is what raises it.
        /// </summary>
        public EventHandler UploadSucceeded;

        private async Task<bool> GetAppStatsAsync(Action<string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            var errorMsg = await _HttpClient.GetAppStatsAsync();
            // Success is worked out before the counter drops. InitAsync uses the returned value to
            // decide whether to load scripts, tags and teams.
            var succeed = string.IsNullOrEmpty(errorMsg);
            await DecRequestCounter(errorMsg);
            callback.Invoke(errorMsg);
            return succeed;
        }

        private async Task CheckOutScriptAsync(long id, Action<long, string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.CheckOutPsScriptAsync(id);
            await DecRequestCounter(errorMsg);
            callback.Invoke(id, errorMsg);
        }

        private async Task SubmitScriptAsync(long id, string comment, Action<long, string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.SubmitPsScriptAsync(id, comment);
            await DecRequestCounter(errorMsg);
            callback.Invoke(id, errorMsg);
        }

        private async Task UnlockScriptAsync(long id, Action<long, string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.UnlockPsScriptAsync(id);
            await DecRequestCounter(errorMsg);
            callback.Invoke(id, errorMsg);
        }

        private async Task ReloadPSScriptAsync(long id, Action<long, string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.GetPsScriptAsync(id);
            await DecRequestCounter(errorMsg);
            callback.Invoke(id, errorMsg);
        }

        /// <summary>
        /// Loads the whole script list. During a refresh the callback is OnUpdatedScripts, which
        /// rebuilds PSScripts. During init the callback only reports errors, and OnInitialized
        /// rebuilds the list after all loads finish.
        /// </summary>
        private async Task<bool> ReloadPSScriptsAsync(Action<string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.GetPsScriptsAsync();
            await DecRequestCounter(errorMsg);
            callback.Invoke(errorMsg);
            return string.IsNullOrEmpty(errorMsg);
        }

        private async Task<bool> UploadNewScriptAsync(string name, byte[] data, string tags, long ownerID, Action<string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.UploadPSScriptAsync(name, data, tags, ownerID);
            await DecRequestCounter(errorMsg);
            callback.Invoke(errorMsg);
            return string.IsNullOrEmpty(errorMsg);
        }

        /// <summary>
        /// Sends only the ID. UploadPSScript has placed the bytes in _DataMgr.Content beforehand.
        /// </summary>
        private async Task UploadScriptAsync(long id, Action<string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.UploadPSScriptAsync(id);
            await DecRequestCounter(errorMsg);
            callback.Invoke(errorMsg);
        }

        private async Task<bool> GetTagItemsAsync(Action<string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.GetTagItemsAsync();
            await DecRequestCounter(errorMsg);
            callback.Invoke(errorMsg);
            return string.IsNullOrEmpty(errorMsg);
        }

        private async Task<bool> GetTeamsAsync(Action<string> callback)
        {
            await IncRequestCounter().ConfigureAwait(false);
            string errorMsg = await _HttpClient.GetTeamsAsync();
            await DecRequestCounter(errorMsg);
            callback.Invoke(errorMsg);
            return string.IsNullOrEmpty(errorMsg);
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Returns true when there is an error, so callers test !RaiseError(msg) as success. A
        /// successful call leaves an earlier ErrorMessage as it was.
        /// </summary>
        private bool RaiseError(string errorMsg)
        {
            if (string.IsNullOrEmpty(errorMsg)) return false;

            ErrorMessage = errorMsg;
            this.RaisePropertyChanged(() => ErrorMessage);
            return true;
        }

        /// <summary>
        /// User info is published even when there is an error. Only on success is the list rebuilt
        /// and the content of scripts locked by the current user fetched in the background.
        /// </summary>
        private void OnInitialized(string errorMsg = null)
        {
            OnUpdatedCurrentUser();
            if (!RaiseError(errorMsg)) {
                OnUpdatedScripts();
                Task.Run(() => ReloadCheckedOutScriptsAsync());
            }
        }

        private async Task ReloadCheckedOutScriptsAsync()
        {
            // Uses OnScriptCheckedOut as the callback, so each script this user already holds gets
            // a content view model and a "Checkout<id>" notification, just as after a fresh
            // checkout. It relies on PSScripts having been filled first.
            await Task.WhenAll(GetMyLockedScriptIDs().Select(id => GetScriptContentAsync(id, OnScriptCheckedOut)));

        }

        private void OnUpdatedCurrentUser()
        {
            CurrentUserDisplayName = _DataMgr.CurrentUser;
            CurrentUserAccounts    = _DataMgr.CurrentUserAccounts;
            IsSuperAdmin           = _DataMgr.CurrentUserRoleID == _WellknownIDs.AdminRoleID;
            // A connection is assumed whenever the backend reported a non-empty display name for
            // the current user.
            HasConnection          = !string.IsNullOrEmpty(CurrentUserDisplayName);
            this.RaisePropertyChanged(() => HasConnection);
            this.RaisePropertyChanged(() => CurrentUserDisplayName);
            this.RaisePropertyChanged(() => CurrentUserAccounts);
            this.RaisePropertyChanged(() => IsSuperAdmin);
        }

        private void OnUpdatedScripts(string errorMsg = null)
        {
            if (!RaiseError(errorMsg))
            {
                // Invoke blocks until the UI thread has run the rebuild, because this callback
                // arrives on a thread-pool thread. A script whose owner ID matches no admin team,
                // or any script when AdminTeams is null, gets a placeholder team with ID 0 and
                // Slate color.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    PSScripts.Clear();
                    foreach (var script in _DataMgr.Values.Values)
                    {
                        var team = _DataMgr.AdminTeams?.FirstOrDefault(x => x.ID == script.MyOwner_ID);
                        if (team == null) team = new RoleAssignment { ID = 0, TeamColor = TileColors.Slate };
                        PSScripts.Add(new PSScriptWrapper(script, CurrentUser, team.DisplayName, team.TeamColor));
                    }
                    // Notifying PSScriptVMs makes bindings read the filtered and sorted view again
                    // after the rebuild.
                    this.RaisePropertyChanged(()=>PSScriptVMs);
                    RaiseCanExecuteChanged();
                });
            }
        }

        #region View
        protected bool CanView(object obj)
        {
            // Any script that is not checked out can be viewed; checked-out scripts already have
            // their content loaded by the checkout.
            if (obj is PSScriptWrapper && (obj as PSScriptWrapper).State != EditState.IsCheckedout) return true;
            return false;
        }

        private void OnClickedView(object obj)
        {
            if (obj is PSScriptWrapper)
            {
                var data = obj as PSScriptWrapper;
                // Not awaited; the result arrives through OnViewScriptContent, which raises
                // "View<id>".
                GetScriptContentAsync(data.ID, OnViewScriptContent);
            }
        }

        private void OnViewScriptContent(long id, string errorMsg)
        {
            if (!RaiseError(errorMsg))
            {
                UpdateScriptContentVM(id);
                RaisePropertyChanged($"{PropertyView}{id}");
            }
        }
        #endregion

        protected bool CanCheckin(object obj)
        {
            // Check-in has the same condition as unlock: the script's State must be IsCheckedout.
            return CanUnlock(obj);
        }

        private void OnClickedCheckin(object obj)
        {
            if (obj is PSScriptWrapper)
            {
                var data = obj as PSScriptWrapper;
                // Submits nothing by itself. It raises "Checkin<id>" so a listener can gather the
                // edited bytes and a comment and then call Checkin.
                RaisePropertyChanged($"{PropertyCheckin}{data.ID}");
            }
        }

        /// <summary>
        /// Stores a private copy of the data in the cache, adding or replacing it, then submits in
        /// the background; the outcome goes to OnScriptSubmitted.
        /// </summary>
        public void Checkin(long id, byte[] data, string comment)
        {
            if (_DataMgr.Content.ContainsKey(id))
                _DataMgr.Content[id] = data.Clone() as byte[];
            else _DataMgr.Content.Add(id, data.Clone() as byte[]);

            Task.Run(() => SubmitScriptAsync(id, comment, OnScriptSubmitted));
        }
        public void UploadPSScript(long id, byte[] data)
        {
            if (_DataMgr.Content.ContainsKey(id))
                _DataMgr.Content[id] = data.Clone() as byte[];
            else _DataMgr.Content.Add(id, data.Clone() as byte[]);

            // Only errors are reported for this upload; nothing in the list is refreshed
            // afterwards.
            Task.Run(() => UploadScriptAsync(id, OnRequestDone));
        }

        public async Task<bool> UploadNewScript(string name, byte[] data, string tags, long ownerID)
        {
            // Both tags are always present afterwards. For example, "prod" becomes
            // "prod,_UPLOAD_,_DEV_", and null or empty becomes "_UPLOAD_,_DEV_". Each check is a
            // substring test on the whole list.
            if (string.IsNullOrEmpty(tags)) tags = UPLOAD_TAG + "," + DEV_TAG;
            else
            {
                if (!tags.Contains(UPLOAD_TAG)) tags += "," + UPLOAD_TAG;
                if (!tags.Contains(DEV_TAG))    tags += "," + DEV_TAG;
            }

            return await UploadNewScriptAsync(name, data, tags, ownerID, OnNewScriptUploaded);
        }

        public IEnumerable<TagItem> GetTagItems()
        {
            return _DataMgr.TagItems;
        }

        public IEnumerable<RoleAssignment> GetAdminTeams()
        {
            return _DataMgr.AdminTeams;
        }
        private void OnRequestDone(string errorMsg)
        {
            RaiseError(errorMsg);
        }

        /// <summary>
        /// On success the local lock flag is cleared at once, the content view model is refreshed
        /// from the cache, the script's metadata is reloaded in the background, and
        /// "Submit&lt;id&gt;" is raised.
        /// </summary>
        private void OnScriptSubmitted(long id, string errorMsg)
        {
            if (!RaiseError(errorMsg))
            {
                var item = PSScripts.FirstOrDefault(x => x.ID == id);
                if (item != null)
                {
                    item.RT_Locked = false;
                    this.RaisePropertyChanged(() => PSScripts);
                }

                UpdateScriptContentVM(id);
                Task.Run(() => ReloadPSScriptAsync(id, UpdatePSScriptVM));
                RaisePropertyChanged($"{PropertySubmit}{id}");
            }
        }

        private void OnNewScriptUploaded(string errorMsg)
        {
            // Takes the first ID in LastUploads and removes it. It reloads everything, and only if
            // that reload succeeds does it fetch the new script's content. That fetch shows the
            // script through OnViewScriptContent and raises UploadSucceeded.
            if ((!RaiseError(errorMsg)) && (_DataMgr.LastUploads.Count > 0))
            {
                var lastItem = _DataMgr.LastUploads.FirstOrDefault();
                _DataMgr.LastUploads.Remove(lastItem);
                Task.Run(() => UpdatePsScriptVMsAsync().ContinueWith(x =>
                {
                    if (x.IsCompleted && x.Result)
                        Task.Run(() => GetUploadedScriptContentAsync(lastItem, OnViewScriptContent));
                }));
            }
        }

        #region Refresh
        protected bool CanRefresh(object obj = null)
        {
            // IsLoading also depends on this check; the command parameter is ignored.
            return _runningRequestsCounter == 0;
        }
        #endregion

        #region Checkout
        protected bool CanCheckout(object obj)
        {
            bool retVal = false;
            if (obj is PSScriptWrapper)
            {
                var data = obj as PSScriptWrapper;
                // Requires the script to be Editable and not locked by anyone.
                retVal = ((data.State == EditState.Editable) && (!data.RT_Locked));
            }
            return retVal;
        }

        private void OnClickedCheckout(object obj)
        {
            if (obj is PSScriptWrapper)
            {
                var data = obj as PSScriptWrapper;
                Task.Run(() => CheckOutScriptAsync(data.ID, OnScriptCheckedOut));
            }
        }

        /// <summary>
        /// Creates or updates the content view model from the cache, reloads the script's lock
        /// state in the background, and raises "Checkout&lt;id&gt;".
        /// </summary>
        private void OnScriptCheckedOut(long id, string errorMsg)
        {
            if (!RaiseError(errorMsg))
            {
                UpdateScriptContentVM(id);
                Task.Run(() => ReloadPSScriptAsync(id, UpdatePSScriptVM));
                RaisePropertyChanged($"{PropertyCheckout}{id}");
            }
        }
        #endregion

        protected bool CanUnlock(object obj)
        {
            bool retVal = false;
            if (obj is PSScriptWrapper)
            {
                retVal = ((obj as PSScriptWrapper).State == EditState.IsCheckedout);
            }
            return retVal;
        }

        public bool CanCheckinScript(long id)
        {
            // Blocks the calling thread until the script has been reloaded from the backend, so
            // the returned state reflects the server and not the cached list.
            Task.Run(() => ReloadPSScriptAsync(id, UpdatePSScriptVM)).Wait();
            var data = PSScripts.FirstOrDefault(x => x.ID == id);
            return ((data != null) && (data.State == EditState.IsCheckedout));
        }

        private void OnClickedUnlock(object obj)
        {
            if (obj is PSScriptWrapper)
            {
                var data = obj as PSScriptWrapper;
                // The local lock flag is cleared before the request is sent, so the list shows the
                // unlock straight away.
                data.RT_Locked = false;
                this.RaisePropertyChanged(() => PSScripts);
                Task.Run(() => UnlockScriptAsync(data.ID, OnScriptUnlocked));
            }
        }

        private void OnScriptUnlocked(long id, string errorMsg)
        {
            if (!RaiseError(errorMsg))
            {
                // Refreshes the wrapper from the cache, then fetches the content again; that fetch
                // raises "View<id>", while "Unlock<id>" is raised right away.
                UpdatePSScriptVM(id);
                Task.Run(() => GetScriptContentAsync(id, OnViewScriptContent));
                RaisePropertyChanged($"{PropertyUnlock}{id}");
            }
        }
        #endregion

        /// <summary>
        /// Keeps one view model per ID, creating it or pushing new bytes into it. It expects
        /// _DataMgr.Content to already hold the ID.
        /// </summary>
        private void UpdateScriptContentVM(long id)
        {
            ScriptContentViewModel vm = PSContentVMs.FirstOrDefault(x => x.ID == id);
            if (vm == null)
            {
                vm = new ScriptContentViewModel(id, _DataMgr.Content[id]);
                PSContentVMs.Add(vm);
            }
            else
            {
                vm.SetData(_DataMgr.Content[id]);
            }
            this.RaisePropertyChanged(() => PSContentVMs);
        }

        /// <summary>
        /// Adapts the single-ID update to the (id, errorMsg) callback signature used by the request
        /// helpers.
        /// </summary>
        private void UpdatePSScriptVM(long id, string errorMsg)
        {
            if (!RaiseError(errorMsg))
            {
                UpdatePSScriptVM(id);
            }
        }

        internal void UpdatePSScriptVM(long id)
        {
            // An existing wrapper gets its Script fields copied from the cache. A new wrapper gets
            // an empty team name and Slate color, unlike the team lookup done in OnUpdatedScripts.
            var vm = PSScripts.FirstOrDefault(x => x.ID == id);
            if (vm != null)
                BaseEntity.CopyData(vm.Script, _DataMgr.Values[id], false);
            else
                PSScripts.Add(new PSScriptWrapper(_DataMgr.Values[id], CurrentUser, "", TileColors.Slate));
            this.RaisePropertyChanged(() => PSScriptVMs);
            RaiseCanExecuteChanged();
        }

        private async Task<bool> UpdatePsScriptVMsAsync(object obj=null)
        {
            var success = false;
            try
            {
                // Until the first init succeeds, a refresh repeats the full initialization instead
                // of a partial reload.
                if (!IsInitialized)
                {
                    success = await InitAsync(OnRequestDone);
                    if (success)
                    {
                        IsInitialized = true;
                        OnInitialized(string.Empty);
                    }
                }
                else
                {
                    // These loads run one after another, and all three run even if an earlier one
                    // fails. Any exception is caught, and the method then returns false.
                    var tagsOK   = await GetTagItemsAsync(OnRequestDone);
                    var teamsOK  = await GetTeamsAsync(OnRequestDone);
                    var scriptsOK = await ReloadPSScriptsAsync(OnUpdatedScripts);
                    success = (tagsOK & teamsOK & scriptsOK);
                }
            }
            catch(Exception)
            {
            }
            return success;
        }

        #region FILTERING
        public string SearchString {
            get { return _searchString; }
            set {
                if (value != _searchString) {
                    _searchString = value;
                    // Refresh runs Filter again over every wrapper.
                    PSScriptVMs?.Refresh();
                }
            }
        }
        private string _searchString;


        public bool ViewEditableOnly {
            get { return _viewEditable; }
            set {
                if (value != _viewEditable)
                {
                    _viewEditable = value;
                    PSScriptVMs.Refresh();
                }
            }
        }
        /// <summary>
        /// Starts as true, so scripts whose State is None are hidden until this is turned off.
        /// </summary>
        private bool _viewEditable = true;

        public ICollectionView PSScriptVMs {
            get {
                // The default view is shared by every binding to PSScripts. The filter is set
                // again on each read, and the sort by DisplayName is added only once.
                ICollectionView view = CollectionViewSource.GetDefaultView(PSScripts);
                view.Filter = (p) => { return Filter((PSScriptWrapper)p); };

                if (view.SortDescriptions.Count == 0)
                    view.SortDescriptions.Add(new SortDescription() { Direction = ListSortDirection.Ascending, PropertyName = nameof(ViewModel.PSScriptWrapper.DisplayName) });

                return view;
            }
        }

        private bool Filter(PSScriptWrapper item)
        {
            return EditableFilter(item) && SearchTextBoxFilter(item);
        }

        private bool EditableFilter(PSScriptWrapper script)
        {
            if (!ViewEditableOnly) return true;

            return (script.State != EditState.None);
        }

        private bool SearchTextBoxFilter(PSScriptWrapper script)
        {
            // Each space-separated term must appear, ignoring case, in the display name or the tag
            // names. For example, "deploy prod" matches "DeployWeb" tagged "PROD" but not an
            // untagged "DeployWeb".
            if (string.IsNullOrEmpty(SearchString)) return true;

            var split = SearchString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var original in split)
            {
                var s = original.ToLowerInvariant();
                if (!script.DisplayName.ToLowerInvariant().Contains(s) && !script.RT_LIST_TagNames.ToLowerInvariant().Contains(s))
                    return false;
            }
            return true;
        }
        #endregion FILTERING
    }
}
