/*
 * Queues email-triggered commands under rolling integer IDs and starts them from a periodic
 * worker, at most one per tick, through the runner. Each CommandElement records the started job or
 * the error text so callers can poll GetRunning and HasError. Stop only sets a flag that later
 * ticks check.
 */
using System;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;

namespace Com.JalteRix.VSR.BE.EMail
{
	public class CommandElement
	{
		public CommandElement(ActionContext action, ActionParams param, string[] options, RequestInfo owner, string reference = "")
		{
			Action = action;
			Param = param;
			Options = options;
			Owner = owner;
			Ref = reference;
			Job = null;
			Error = "";
		}
		public ActionContext Action { get; private set; }
		public ActionParams Param { get; private set; }
		public string[] Options { get; private set; }
		public RequestInfo Owner { get; private set; }
		public string Ref { get; private set; }

		public string Error { get; private set; }
		public JobControl Job { get; private set; }

		/// <summary>
		/// A command not yet started counts as running; an error makes it false, otherwise the
		/// job's Running flag decides.
		/// </summary>
		public bool GetRunning()
		{
			if (HasError())
				return false;
			if (Job == null)
				return true;
			return Job.Running;
		}
		public bool HasError() { return !string.IsNullOrEmpty(Error); }
		internal void SetRunning(JobControl job) { this.Job = job; }
		internal void SetError(string error) { this.Error = error; }
	}

	public class CommandQ
	{
		private KTQueue<int, CommandElement> _myCQueue = new KTQueue<int, CommandElement>("CommandQ");
		private static readonly int _MAXCQUEUE_ = 999;   // Max request q id

		private int _QueueID = 1;                   // ID of the next CQ Queue entry to use
		/// <summary>
		/// IDs wrap after passing the maximum: when _QueueID is 1000 the call returns 1000 and
		/// resets _QueueID to 1, so IDs run 1 to 1000 before repeating.
		/// </summary>
		private int _NextID
		{ get { int ret = _QueueID++; if (ret > _MAXCQUEUE_) _QueueID = 1; return ret; } }

		private IRunner _Runner;
		private ServiceEventLogger _EventLogger;
		private bool _Stopping;

		public CommandQ(IRunner runner, ServiceEventLogger eventlogger)
		{
			_Runner = runner;
			_EventLogger = eventlogger;
		}

		public int AddCommand(CommandElement command)
		{
			int next_id = _NextID;
			var elem = new KTQueueElement<int, CommandElement>(next_id, command);
			_myCQueue.TryAdd(elem);
			return next_id;
		}

		public CommandQ Start(PMWorkerFactory workerFactory, int msInterval)
		{
			workerFactory.StartNewPeriodic(Work, "EmailInCommandQ", msInterval);
			return this;
		}

		public void Stop()
		{
			this._Stopping = true;
		}

		private void Work(WorkerTaskBase task, object obj)
		{
			if (_Stopping) return;

			// A result of 200 or more from the runner skips this tick and leaves the queue
			// untouched.
			if (_Runner.CanEnqueueJob() >= 200)
				return;

			var elem = _myCQueue.Get();
			if (elem == null)
				return;
			// An element whose start failed is not removed and keeps its Error set.
			if (_StartCommand(elem.Instance))
				_myCQueue.Remove(elem);
		}

		private bool _StartCommand(CommandElement elem)
		{
			try
			{
				if (_Stopping)
					throw new Exception(String.Format("EmailIn: Starting action '{0}' cancelled - shutting down.", elem.Action.DisplayName));

				var job = _Runner.RunJob(elem.Param, elem.Options);
				elem.SetRunning(job);

				// A job that reports an error still counts as started, so the element is removed
				// and only the log records the error.
				if (job.IsError)
					_LogError(elem.Action, elem.Param.ReqInfo.Source, job.OutErrorString);

				return true;
			}
			catch (Exception e)
			{
				string msg = ILog.GetInnerExceptionsString(e);
				_LogError(elem.Action, elem.Param.ReqInfo.Source, msg);
				elem.SetError(msg);
				return false;
			}
		}

		private void _LogError(ActionContextItem action, ExecutionSource source, string msg)
		{
			var errmsg = "Error starting command: " + msg;
			Log.ASR.ErrorFormat(errmsg);
			// The event logger is optional; without one the error goes only to the log.
			if (_EventLogger != null)
				_EventLogger.WStartAction(action, errmsg, RunSource.ExecutionSourceName(source));
		}
	}
}
