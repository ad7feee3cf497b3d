using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvviNo.Hub.Sdk.ClientPlatform.Client
{
	/// <summary>
	/// Runs ThreadMain on a dedicated thread that is stopped only through a shared cancellation
	/// token.
	/// </summary>
	public abstract class ClientThreadPlugin : ClientPluginBase, IClientPlugin, IStoppable
	{
		private readonly Object lockObject = new Object();
		private Thread _thread;
		/// <summary>
		/// Token source for the current thread; once cancelled it is replaced on the next start, so a
		/// thread started after a stop receives a fresh token.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		public abstract string Name { get; }

		protected abstract void ThreadMain(CancellationToken cancellationToken);

		public bool StopRequested { get; set; }


		public bool Started
		{
			get
			{
				lock (lockObject)
				{
					return _thread != null && _thread.IsAlive;
				}
			}
		}

		public ThreadState State
		{
			get
			{
				lock (lockObject)
				{
					return _thread != null ? _thread.ThreadState : ThreadState.Unstarted;
				}
			}
		}


		public void Start()
		{
			lock (lockObject)
			{
				StopRequested = false;

				// A live thread whose token is not cancelled counts as started here, whether it is
				// running, sleeping or waiting.
				if (_thread != null && _thread.IsAlive && !this.cancellationTokenSource.IsCancellationRequested)
					return;

				if (_thread != null)
				{
					Abort();
				}

				if (this.cancellationTokenSource.IsCancellationRequested)
				{
					this.cancellationTokenSource = new CancellationTokenSource();
					StopRequested = false;
				}

				_thread = new Thread(ThreadPrivate);
				_thread.Start(this.cancellationTokenSource.Token);
			}
		}

		private void Abort()
		{
			lock (lockObject)
			{
				this.StopRequested = true;
				this.cancellationTokenSource.Cancel();
			}
		}

		public async Task StopAsync()
		{
			lock (lockObject)
			{
				Abort();
			}

			int retries = 50;
			await Task.Delay(50).ConfigureAwait(false);

			// Polls about every 100 ms for at most 49 rounds, roughly 5 seconds in all, before
			// giving up.
			while (Started && --retries > 0)
			{
				await Task.Delay(100).ConfigureAwait(false);
			}

			lock (lockObject)
			{
				// Cancellation is cooperative, so a thread that ignores the token keeps running
				// after StopAsync returns.
				if (Started)
				{
					Abort();
				}
			}
		}
		private void ThreadPrivate(object cancellationToken)
		{
			if (cancellationToken is CancellationToken token)
			{
				ThreadMain(token);
			}
			else
			{
				// The thread is always started with a CancellationToken, so this branch runs only
				// if some other argument reaches it.
				throw new ArgumentException(nameof(cancellationToken));
			}
		}
	}
}
