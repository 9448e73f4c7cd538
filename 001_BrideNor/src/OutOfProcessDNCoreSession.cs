/*
 * Sets up an out-of-process session from the arguments passed by the native host. It opens one
 * shared-memory task buffer per name in a colon-separated list, and builds a task executor for
 * each from the event names and references stored in that buffer. Once the executors exist, it
 * signals the host-created event, then prepares the managed-to-native scheduler and buffers.
 * ExecLoop then runs every executor on its own task until all of them finish.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrideNor
{
	/**
	 * Represents a .NETCore session (shared domain).
	 * The session is responsible for domain creation and opening communication
	 * channels.
	 */
	public class OutOfProcessDNCoreSession : DNCoreSession
    {
		public readonly object m_dataBufferAccessLock = new object(); // sync bufer access for .Net exceptions

		public OutOfProcessInteropBuffer m_managedToNativeDataBuffer;
		public OutOfProcessInteropBuffer m_managedToNativeErrorBuffer;
		public OutOfProcessSessionArgs SessionArgs;

		public void OpenSession(OutOfProcessSessionArgs sessionArgs)
		{
			SessionArgs = sessionArgs;

			// Splitting on ':' lets a single argument carry several buffer names, one per
			// executor.
			string[] taskBufferNames = SessionArgs.TaskBufferName.Split(':');
			InitExecutorPool(taskBufferNames, SessionArgs.TaskBufferSize);

			// Notify NI side we're opened
			NIEventWaitHandle waitHandle = new NIEventWaitHandle(SessionArgs.HostCreatedEventName);
            // The native side is signalled only after every executor has its buffer open.
            waitHandle.Set();

			DNCoreInteropTaskScheduler.Initialize(this, SessionArgs.ManagedToNativeTaskBufferName, SessionArgs.ManagedToNativeTaskBufferSize);
			m_managedToNativeDataBuffer = new OutOfProcessInteropBuffer();
			m_managedToNativeErrorBuffer = new OutOfProcessInteropBuffer();

			InteropVersion = sessionArgs.InteropVersion;

			Logger.Instance.DebugInfo("Session opened");
		}
		public void InitExecutorPool(string[] taskBufferNames, uint taskBufferSize)
		{
			foreach (var taskBufferName in taskBufferNames)
			{
				// Empty names are skipped, so a value with doubled or trailing colons creates no
				// extra executors.
				if (!string.IsNullOrEmpty(taskBufferName))
				{
					var taskBuffer = new OutOfProcessInteropBuffer();
					taskBuffer.Open(taskBufferName, taskBufferSize);

					// Extract all necessary information to initialize a COresessionInteroptaskexecutor
					ISolvoMexBufferReader bufferReader = new SolvoMexBufferReader(taskBuffer);
					// The buffer starts with four UTF-8 strings. Only the second and third, the
					// request and response event names, are kept, but the first and fourth must
					// still be read to move past them.
					bufferReader.ReadUTF8String();
					var reqEventName = bufferReader.ReadUTF8String();
					var resEventName = bufferReader.ReadUTF8String();
					bufferReader.ReadUTF8String();
					var references = bufferReader.ReadUTF8StringVector();

					var reqEvent = new NIEventWaitHandle(reqEventName);
					var resEvent = new NIEventWaitHandle(resEventName);
					var taskExecutor = new DNCoreInteropTaskExecutor(this, taskBuffer,
						reqEvent, resEvent,
						references);
					m_taskExecutors.Add(taskExecutor);
				}
			}
		}

		public void ExecLoop()
		{
			// One executor per thread
			List<Task> runningExecutorTasks = new();
			m_taskExecutors.ForEach(taskExecutor =>
			{
				runningExecutorTasks.Add(Task.Run(() => taskExecutor.ExecLoop()));
			});

			// This blocks the calling thread until every executor loop has returned.
			Task.WaitAll(runningExecutorTasks.ToArray());
		}
		public void CloseSession()
		{
			Logger.Instance.DebugInfo("Session closed");
		}

		protected List<SolvoMexTaskExecutor> m_taskExecutors = new();
	}
}
