#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;

#endregion


namespace Com.JalteRix.VSR.Base.Services {
  /// <summary>
  /// A queue that can be used as a "Retry" buffer when only some elements can be exported (i.e. transfered to some external DB).
  /// If an instance cannot be committed, it may be added back to the queue (<see cref="Fail(IEnumerable{T})"/>).
  /// If a repository is given on construction, these elements can be stored for a later "retry" even across service instance runs.
  /// </summary>
  /// <remarks>As long as no element of the specified type T can be committed the ScanID-iteration through the jobs will not work at all (no exceptions until so far...).</remarks>
  public class ExportQueue<T> where T : BaseEntity {
    /// <summary>
    /// The event logger is the only required argument; a null one throws after the other fields are
    /// already set. exportThroughRepo only takes effect when a repository is given.
    /// </summary>
    public ExportQueue(ServiceEventLogger eventlogger, QueueElementFactory<T> factory, IInstanceRepository<T, string> repo = null, bool exportThroughRepo = false) {
      _ElemFactory = factory;
      _Repo = repo;
      _useRepo = repo != null;
      _exportTroughRepo = exportThroughRepo;
      if (eventlogger == null) {
        throw new ArgumentNullException("ServiceEventLogger not given");
      }
      _EventLogger = eventlogger;
    }

    /// <summary>Add a new element to the end of the queue.</summary>
    /// <remarks>T is pending.</remarks>
    public void AddElement(T instance) {
      Log.ASR.DbgAssert(!_IsClosed, "FATAL: ExportQueue is closed!!!");

      QueueElement<T> e = _ElemFactory.Create(instance);
      _Pending.Add(e);
      // In export-through mode every new element is written to the repository at once, which is
      // why Close does not store pending elements again in that mode.
      if (_useRepo && _exportTroughRepo) {
        _TryAddToRepo(e);
      }
    }

    public void AddElements(IEnumerable<T> instances) {
      foreach (T t in instances) {
        AddElement(t);
      }
    }

    /// <summary>Remove an element from the queue.</summary>
    public void Commit(T instance) {
      long id = _ElemFactory.GetInstanceID(instance);
      QueueElement<T> elem = _Pending.Remove(id);
      // If the instance is not pending, its repository entry is still removed by name, so a stored
      // copy is not retried after it was committed.
      if (elem == null) {
        Log.ASR.DbgAssertFormat("ExtDB Queue: Committed instance ID={0} not pending! ({1})", id, instance);
        if (_useRepo) {
          string key = _ElemFactory.GetInstanceName(instance);
          _Repo.Remove(key);
        }
      } else {
        // IsMarked is set only by GetNext, so this counter separates commits of retried elements
        // from first-time commits.
        PerfMon.SCRDatabase.ExternalDbDeferredPerc.Inc(elem.IsMarked);
        Log.ASR.DbgAssertFormat(instance.Equals(elem.Instance), "ExtDB Queue: Element mismatch on ID={0} removing {1} from pending queue: {2}", id, instance, elem.Instance);
        if (_useRepo) {
          _Repo.Remove(elem.Name);
        }
      }
    }

    /// <summary>Mark an instance as "to be re-tried".</summary>
    public void Fail(T instance) {
      // After Close, failures are dropped without being queued or stored.
      if (_IsClosed) {
        return;
      }
      long id = _ElemFactory.GetInstanceID(instance);
      QueueElement<T> elem = _Pending.Remove(id);
      if (elem == null) {
        Log.ASR.DbgAssertFormat("ExtDB Queue: Failed instance ID={0} not pending! ({1})", id, instance);
      } else {
        // Cleared here and set again only when GetNext hands the element out once more.
        elem.IsMarked = false;
        Log.ASR.DbgAssertFormat(instance.Equals(elem.Instance), "ExtDB Queue: Element mismatch on ID={0} removing {1} from pending queue: {2}", id, instance, elem.Instance);
        // With a repository, an element is queued for retry only once it is stored. If storing
        // fails, it is reported as lost and dropped.
        if (_useRepo && !elem.IsInRepo) {//Added faulty reports with export-through mode
          _TryAddToRepo(elem);
        }
        if (!_useRepo || elem.IsInRepo) {
          _Queue.Add(elem);
          // Tells _TryGetNext that the next read starts a new retry round.
          _addedToQueue = true;
          PerfMon.SCRDatabase.ExternalDbQueued.Inc();
        } else {
          PerfMon.SCRDatabase.ExternalDbExportFailed.Inc();
          string s = _ElemFactory.GetInstanceInfo(elem.Instance);
          _EventLogger.EExternalDatabaseLost(elem.Name, s);
        }
      }
    }

    /// <summary>Mark the given instances as "to be re-tried".</summary>
    /// <param name="instances">This list must not be modified while iterating through it.</param>
    public void Fail(IEnumerable<T> instances) {
      foreach (T instance in instances) {
        Fail(instance);
      }
    }

    public bool HasNext() {
      return _Queue.Count > 0;
    }

    /// <summary>Try to read the next element from the queue.</summary>
    /// <returns>T or null, if none is available.</returns>
    public T GetNext() {
      QueueElement<T> v = null;
      // Elements whose instance cannot be read from the repository are dropped by TryReadFromRepo.
      // The loop goes on until it finds an element with an instance, or the queue is empty or
      // closed.
      do {
        v = _IsClosed ? null : _TryGetNext();
        if (v != null) {
          PerfMon.SCRDatabase.ExternalDbQueued.Dec();
          if (!_useRepo) {
            Log.ASR.DbgAssertFormat(v.HasInstance(), "In-memory buffer element has no instance: {0}", v.Name);
          } else if (!v.HasInstance()) {
            TryReadFromRepo(v);
          }
        }
      } while (v != null && !v.HasInstance());   // Wenn _IsClosed gesetzt wurde im Aufruf von _TryGetNext
      if (v == null) {
        return null;
      }
      v.IsMarked = true;
      PerfMon.SCRDatabase.ExternalDbRetries.Inc();
      return v.Instance;
    }

    /// <summary>
    /// Moves the next element from the deferred queue to pending. The state changes happen under
    /// the lock, and the events are logged only after the lock is released. The first read after
    /// new additions logs "retrying" with the queue size including the taken element: 4 queued
    /// gives Count 3 after removal, so the logged value is 4. The first empty read after removals
    /// logs "done".
    /// </summary>
    private QueueElement<T> _TryGetNext() {
      // we mustn't write to the log while holding the lock!

      QueueElement<T> v;
      bool entering = false, leaving = false;
      int retries = 0;
      lock (_lockobj) {
        v = _Queue.GetNext();
        if (v != null) {
          _Pending.Add(v);
          _Queue.Remove(v.ID);
          if (_addedToQueue) {
            _retrycount = _Queue.Count+1;
          }
          entering = _addedToQueue;
          _addedToQueue = false;
          _removedFromQueue = true;
          retries = _retrycount;
        } else {
          leaving = _removedFromQueue;
          _removedFromQueue = false;
          retries = _retrycount;
        }
      }
      if (entering) {
        _EventLogger.IExportQueueRetrying(retries);
      }
      if (leaving) {
        _EventLogger.IExportQueueRetryDone(retries);
      }
      return v;
    }

    /// <summary>
    /// Without a repository there is nothing to restore, so 0 is returned. Repository names must
    /// parse to a nonzero ID; any other name, including "0", is marked faulty. Restored elements
    /// hold only their ID, and the instance is read lazily in GetNext. Returns the repository
    /// count.
    /// </summary>
    public int Init() {
      if (!_useRepo) {
        return 0;
      }
      IEnumerable<string> values = _TryLoadFromRepo();
      foreach (string list in values) {
        long myid = StrHelper.StringToLong(list, 0, "ExportQueue repository names");
        if (myid == 0) {
          Log.ASR.WarnFormat("ExtDB Queue: Unexpected file '{0}' in ExportQueue repository.", list);
          _Repo.Faulty(list);
        } else {
          QueueElement<T> elem = _ElemFactory.Create(myid);
          _Queue.Add(elem);
          _addedToQueue = true;
          PerfMon.SCRDatabase.ExternalDbQueued.Inc();
          elem.IsInRepo = true;
        }
      }
      return _CheckCount();
    }

    /// <returns>Number of pending elements that weren't commited and were saved to the repository, -1 if OnClosed was called before.</returns>
    public int Close() {
      if (!_IsClosed) {
        _IsClosed = true;

        List<QueueElement<T>> pending = _Pending.Values.ToList();
        int mycnt = pending.Count;
        if (_useRepo && mycnt > 0 && !_exportTroughRepo) {
          Log.ASR.InfoFormat("ExtDB Queue: Storing {0} pending elements to the repository...", mycnt);
          foreach (QueueElement<T> elem in pending) {
            if (elem.HasInstance() && !elem.IsInRepo) {
              _Repo.Add(elem.Instance, elem.Name);
            }
            _Pending.Remove(elem.ID);
          }
        }

        return mycnt;
      }
      return -1;
    }

    /// <summary>Executed after every adding of an element to the queue.</summary>
    /// <returns>current number of elements in the queue.</returns>
    private int _CheckCount() {
      int c = _Repo.Count;
      // _lastcount starts at -90, so the first warning comes at 10 elements. After that it is
      // rounded down to a hundred: at 257 it becomes 200, and the next warning comes at 300.
      if (c >= _lastcount + 100) {
        _lastcount = (c / 100) * 100;
        _EventLogger.WExportQueueFull(_Repo.Name, c, _Repo.Limit);
      }
      return c;
    }

    private void _TryAddToRepo(QueueElement<T> elem) {
      try {
        // A name of "0" would be treated as an unexpected file by Init and marked faulty on the
        // next load.
        const string ZERO = "0";
        string myname = elem.Name;
        Log.ASR.DbgAssertFormat( 
            !ZERO.Equals(myname, StringComparison.Ordinal),
            "Unexpected write ExtDB queue element '0'?");
        _Repo.Add(elem.Instance, myname);
        elem.IsInRepo = true;
        _CheckCount();
      } catch (Exception re) {
        string sInstanceInfo = _ElemFactory.GetInstanceInfo(elem.Instance);
        string eText = string.Format("Failed to store element '{0}' ({1})", elem.Name, sInstanceInfo);
        Log.ASR.ErrorFormat(re, eText);
        _EventLogger.EExportQueueError(re, _Repo.Name, eText);
      }
    }

    private IEnumerable<string> _TryLoadFromRepo() {
      try {
        return _Repo.Load();
      } catch (Exception re) {
        _EventLogger.EExportQueueError(re, _Repo.Name, "Failed to load buffered reports for the external database");
      }
      // A load failure leaves Init with nothing to queue.
      return new List<string>();
    }

    private void TryReadFromRepo(QueueElement<T> elem) {
      ASRuntime at = new ASRuntime();
      string key = elem.Name;
      // Read here so the error and lost-element messages have it even when Read throws.
      string repoInfo = _Repo.RepoSpecificInfo(key);// before exceptions!
      try {
        elem.Instance = _Repo.Read(key);
      } catch (Exception re) {
        string eText = string.Format("Failed to read queued element '{0}' from {1} (also check *.err)", key, repoInfo);
        Log.ASR.ErrorFormat(re, eText);
        _EventLogger.EExportQueueError(re, _Repo.Name, eText);
      }
      if (elem.HasInstance()) {
        Log.ASR.InfoFormat("Queue element read from repository: {0}, {1} ({2}): {3}", elem.Instance, key, at.Elapsed, repoInfo);
      } else {
        PerfMon.SCRDatabase.ExternalDbExportFailed.Inc();
        _EventLogger.EExternalDatabaseLost(key, repoInfo);
        _Repo.Faulty(key);
        _Pending.Remove(elem.ID);
      }
    }

    #region private fields

    private IInstanceRepository<T, string> _Repo;     // buffer
    private readonly TQueue<T> _Pending = new TQueue<T>("PendingQ");
    private readonly TQueue<T> _Queue = new TQueue<T>("DeferredQ");
    private bool _useRepo;                            // wird gesetzt im Konstruktor
    private bool _exportTroughRepo;
    private readonly object _lockobj = new object();  // locks for GetNext (nothing else isn't used from concurrent threads)
    private bool _addedToQueue;
    private bool _removedFromQueue;
    private int _retrycount;
    private int _lastcount = -90;
    private ServiceEventLogger _EventLogger { get; set; }
    private QueueElementFactory<T> _ElemFactory;
    private bool _IsClosed;

    #endregion
  }  // class ExportQueue

  // An das Delegate werden nur die (wenn auch zusammengefassten) public-Methoden des Interfaces IRegistry<T> weitergeleitet
  public class RegistryDelegate<T> : IRegistry<T> {

    /// <summary>
    /// Subclasses override single members and forward the rest to this wrapped registry.
    /// </summary>
    protected IRegistry<T> _delegate;

    protected RegistryDelegate(IRegistry<T> myDelegate) {
      _delegate = myDelegate;
    }

    public virtual bool CheckRegistry(T element) {
      return _delegate.CheckRegistry(element);
    }

    public virtual int GetRegisteredCount() { return _delegate.GetRegisteredCount(); }

    public virtual int GetMaximumCount() { return _delegate.GetMaximumCount(); }

    public virtual List<T> Items { get { return _delegate.Items; } }
  }  // class RegistryDelegate<T> 
}
