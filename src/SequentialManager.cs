/*
 * Runs coroutines one at a time in the order they were started. Each Tick steps only the coroutine
 * at the head of the queue; when it finishes, it is dequeued and its finalizer runs, and the next
 * coroutine first steps on the following Tick. CurrentCoroutineId follows the head and is null
 * once the queue is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Coroutines {
	public class SequentialManager : Disposable {
		/// <summary>
		/// Separate from Manager's list and with no duplicate name check, so Manager and
		/// SequentialManager instances can share manager numbers.
		/// </summary>
		private static List<string> managerNames = new List<string>();

		private readonly int managerID;
		private Queue<Coroutine> coroutines;
		private int nextID;

		public SequentialManager(string name) {
			coroutines = new Queue<Coroutine>();
			Name = name;
			nextID = 0;
			lock (managerNames) {
				managerID = managerNames.Count;
				managerNames.Add(name);
			}
		}

		public int RunningCount {
			get { return coroutines.Count; }
		}

		public ICoroutineID CurrentCoroutineId { get; private set; }

		public string Name { get; private set; }

		public ICoroutineID StartCoroutine(IEnumerator coroutine) {
			return StartCoroutine(coroutine, null);
		}

		public ICoroutineID StartCoroutine(IEnumerator coroutine, Finalizer finalizer) {
			// Create the coroutine.
			int id = nextID++;
			var coroutineID = new CoroutineID(id, managerID);

			// Add the coroutine to the queue.
			coroutines.Enqueue(new Coroutine(coroutine, finalizer, coroutineID));

			// Only set when nothing is pending, so a start made while another coroutine runs does
			// not replace the current ID.
			if (CurrentCoroutineId == null) {
				CurrentCoroutineId = coroutineID;
			}

			return coroutineID;
		}

		public void Tick() {
			if (coroutines.Count <= 0) {
				return;
			}

			// Peek keeps the coroutine at the head of the queue, so it is stepped again on later
			// Ticks until Execute returns false.
			Coroutine currentCoroutine = coroutines.Peek();
			CurrentCoroutineId = currentCoroutine.ID;

			// Execute the coroutine.
			if (!currentCoroutine.Execute()) {
				// Clean up the coroutine when it is finished.
				coroutines.Dequeue();
				// The coroutine is dequeued before its finalizer runs, so a finalizer that starts
				// a new coroutine adds it behind any waiting ones.
				currentCoroutine.Cleanup();

				// Update CurrentCoroutineId
				if (coroutines.Count > 0) {
					CurrentCoroutineId = coroutines.Peek().ID;
				} else {
					CurrentCoroutineId = null;
				}
			}
		}

		protected override void CleanUpManagedResources() {
			// Queued and running coroutines are finalized, as if stopped.
			foreach (var coroutine in coroutines.ToArray()) {
				coroutine.Cleanup();
			}
			coroutines.Clear();
			coroutines = null;
			lock (managerNames) {
				managerNames[managerID] = string.Empty;
			}
		}

		protected override void CleanUpNativeResources() {
		}
	}
}
