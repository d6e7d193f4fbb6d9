/*
 * Runs a console demonstration of the coroutine managers. The first part starts a nested coroutine
 * and a waiting coroutine, each with a finalizer, plus a parallel pair, all on one Manager. It
 * then ticks that manager until nothing runs. The second part queues two counting coroutines on a
 * SequentialManager and ticks it the same way. The shared static tick counter is printed in every
 * line and reset between the two parts, so the output shows which tick each step ran in.
 */
using System;
using System.Collections;
using Coroutines;

namespace Coroutines.Example {
	/// <summary>
	/// Plays the calling program's part: starts coroutines, ticks the managers until nothing runs.
	/// </summary>
	public static class Program {
		/// <summary>
		/// The example's own wait: holds a coroutine for a number of checks.
		/// </summary>
		private class WaitTicks : IYieldAction {
			private int remaining;

			public WaitTicks(int ticks) {
				remaining = ticks;
			}

			/// <summary>
			/// The count is decremented before the check, so WaitTicks(3) returns false, false and
			/// then true on the third check; a count of zero or less continues on the first check.
			/// </summary>
			public bool ContinueExecute() {
				return --remaining <= 0;
			}
		}

		private static int tick;

		private static IEnumerator Count(string name, int steps) {
			for (int i = 1; i <= steps; i++) {
				Console.WriteLine(String.Format("tick {0}: {1} step {2} of {3}", tick, name, i, steps));
				// Yielding null gives up the rest of the tick, so a coroutine prints one step per
				// tick.
				yield return null;
			}
		}

		private static IEnumerator Outer() {
			Console.WriteLine(String.Format("tick {0}: outer starts nested", tick));
			// Yielding an enumerator runs the nested coroutine to its end before this one resumes.
			yield return Count("nested", 2);
			Console.WriteLine(String.Format("tick {0}: outer resumes after nested", tick));
		}

		private static IEnumerator Waiter() {
			Console.WriteLine(String.Format("tick {0}: waiter waits", tick));
			yield return new WaitTicks(3);
			Console.WriteLine(String.Format("tick {0}: waiter done waiting", tick));
		}

		private static void Finished(ICoroutineID id) {
			Console.WriteLine(String.Format("tick {0}: finalizer called for {1}", tick, id));
		}

		public static void Main() {
			using (var manager = new Manager("example")) {
				manager.StartCoroutine(Outer(), Finished);
				manager.StartCoroutine(Waiter(), Finished);
				manager.StartParallelCoroutines(Count("parallel a", 1), Count("parallel b", 2));
				// This is a do-while because the tests expect a started coroutine not to be
				// counted as running before the first Tick, so a plain while would never enter.
				do {
					tick++;
					manager.Tick();
				} while (manager.RunningCount > 0);
			}

			Console.WriteLine("sequential:");
			tick = 0;
			using (var sequential = new SequentialManager("example sequential")) {
				sequential.StartCoroutine(Count("first", 2), Finished);
				sequential.StartCoroutine(Count("second", 2), Finished);
				// A plain while works here because the sequential manager counts queued coroutines
				// as soon as they are started.
				while (sequential.RunningCount > 0) {
					tick++;
					sequential.Tick();
				}
			}
		}
	}
}
