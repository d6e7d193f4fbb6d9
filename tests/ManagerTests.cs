/*
 * Exercises Manager through its public members with xUnit. Each test builds enumerators from the
 * helper iterators, starts them, calls Tick by hand, and reads a log list or a step counter to see
 * exactly which steps ran on which tick. The helpers yield null to end their step for the tick.
 * Gate lets a test decide when a custom wait ends. Every manager is disposed through using so that
 * its name is free for later tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Coroutines;
using Xunit;

namespace Coroutines.Tests {
	/// <summary>
	/// Manager names are shared by every manager in the process, so each test uses its own.
	/// </summary>
	public class ManagerTests {
		/// <summary>
		/// Logs the name plus the step index, e.g. "a0" and then "a1" for count 2, one entry per
		/// tick. A count of 0 logs nothing. It is internal so the sequential tests can share it.
		/// </summary>
		internal static IEnumerator Steps(List<string> log, string name, int count) {
			for (int i = 0; i < count; i++) {
				log.Add(String.Format("{0}{1}", name, i));
				yield return null;
			}
		}

		/// <summary>
		/// The counter lives in an array because iterators cannot take ref parameters, and the test
		/// reads the count from outside.
		/// </summary>
		private static IEnumerator Forever(int[] steps) {
			while (true) {
				steps[0]++;
				yield return null;
			}
		}

		private static IEnumerator Nested(List<string> log) {
			log.Add("outer start");
			yield return Steps(log, "inner", 2);
			log.Add("outer end");
		}

		/// <summary>
		/// Yields whatever it is given, so a test can feed a Gate or a value the manager does not
		/// accept.
		/// </summary>
		private static IEnumerator WaitOn(object yielded, List<string> log) {
			yield return yielded;
			log.Add("after");
		}

		/// <summary>
		/// Holds its coroutine on every check until a test sets Open.
		/// </summary>
		private class Gate : IYieldAction {
			public bool Open;

			public bool ContinueExecute() {
				return Open;
			}
		}

		[Fact]
		public void TickStepsEachCoroutineOnceAndFinalizesFinishedOnes() {
			var log = new List<string>();
			var finalized = new List<ICoroutineID>();
			using (var manager = new Manager("side by side")) {
				ICoroutineID a = manager.StartCoroutine(Steps(log, "a", 2), finalized.Add);
				ICoroutineID b = manager.StartCoroutine(Steps(log, "b", 1), finalized.Add);
				// A coroutine that has been started but not yet ticked is not counted as running.
				Assert.Equal(0, manager.RunningCount);
				Assert.False(manager.IsRunning(a));

				manager.Tick();
				Assert.Equal(new[] { "a0", "b0" }, log.ToArray());
				Assert.Equal(2, manager.RunningCount);

				// Trace: tick 1 logs a0 and b0. Tick 2 logs a1, while b's enumerator ends and b is
				// finalized. Tick 3 ends a. This is why b is finalized before a.
				manager.Tick();
				Assert.Equal(new[] { "a0", "b0", "a1" }, log.ToArray());
				Assert.Equal(new[] { b }, finalized);
				Assert.True(manager.IsRunning(a));
				Assert.False(manager.IsRunning(b));

				manager.Tick();
				Assert.Equal(new[] { b, a }, finalized);
				Assert.Equal(0, manager.RunningCount);
			}
		}

		[Fact]
		public void NestedEnumeratorRunsToItsEndBeforeTheParentResumes() {
			var log = new List<string>();
			using (var manager = new Manager("nesting")) {
				ICoroutineID id = manager.StartCoroutine(Nested(log));
				// The i == 0 clause is needed because IsRunning is false before the first tick.
				// The cap of 10 keeps a broken manager from hanging the test.
				for (int i = 0; i < 10 && (i == 0 || manager.IsRunning(id)); i++) {
					manager.Tick();
				}
				Assert.Equal(new[] { "outer start", "inner0", "inner1", "outer end" }, log.ToArray());
				Assert.False(manager.IsRunning(id));
			}
		}

		[Fact]
		public void YieldActionHoldsTheCoroutineUntilItContinues() {
			var log = new List<string>();
			var gate = new Gate();
			using (var manager = new Manager("custom wait")) {
				ICoroutineID id = manager.StartCoroutine(WaitOn(gate, log));
				// The first tick reaches the yield of gate; the next two ticks find the gate
				// closed.
				manager.Tick();
				manager.Tick();
				manager.Tick();
				Assert.True(manager.IsRunning(id));
				Assert.Empty(log);

				gate.Open = true;
				manager.Tick();
				Assert.Equal(new[] { "after" }, log.ToArray());
				Assert.False(manager.IsRunning(id));
			}
		}

		[Fact]
		public void YieldingAnUnknownValueThrowsOnTheTickThatMeetsIt() {
			using (var manager = new Manager("unknown yield")) {
				manager.StartCoroutine(WaitOn(5, new List<string>()));
				manager.Tick();
				// The first tick reached the yield of 5; the second tick meets the int and throws,
				// with a message naming its type.
				var exception = Assert.Throws<CoroutineException>(() => manager.Tick());
				Assert.Contains(typeof(int).FullName, exception.Message);
			}
		}

		[Fact]
		public void PauseAndResumeTakeEffectAtTheNextTick() {
			var steps = new int[1];
			using (var manager = new Manager("pause")) {
				ICoroutineID id = manager.StartCoroutine(Forever(steps));
				manager.Tick();
				manager.PauseCoroutine(id);
				// The pause is only recorded here. The next tick applies it instead of stepping,
				// so steps stays at 1 across both ticks.
				Assert.False(manager.IsPaused(id));

				manager.Tick();
				manager.Tick();
				Assert.Equal(1, steps[0]);
				Assert.True(manager.IsPaused(id));
				Assert.Equal(1, manager.PausedCount);
				Assert.Equal(0, manager.RunningCount);

				// The resume is deferred as well; the next tick both unpauses the coroutine and
				// steps it, raising steps to 2.
				manager.ResumeCoroutine(id);
				Assert.True(manager.IsPaused(id));
				manager.Tick();
				Assert.Equal(2, steps[0]);
				Assert.False(manager.IsPaused(id));
				Assert.Equal(0, manager.PausedCount);
				Assert.Equal(1, manager.RunningCount);
			}
		}

		[Fact]
		public void StopCoroutineCallsTheFinalizerOnceEvenWhenStoppedTwice() {
			var finalized = new List<ICoroutineID>();
			using (var manager = new Manager("stop twice")) {
				ICoroutineID id = manager.StartCoroutine(Forever(new int[1]), finalized.Add);
				manager.Tick();
				manager.StopCoroutine(id);
				manager.StopCoroutine(id);
				// A stopped coroutine stays running until the next tick ends it, and stopping it
				// twice still finalizes it once.
				Assert.True(manager.IsRunning(id));

				manager.Tick();
				Assert.Equal(new[] { id }, finalized);
				Assert.False(manager.IsRunning(id));
			}
		}

		[Fact]
		public void StopAllReachesRunningAndPausedOnesAndStopAndRemoveAndDisposeFinalize() {
			var finalized = new List<ICoroutineID>();
			ICoroutineID running, queued;
			using (var manager = new Manager("stop all")) {
				manager.StartCoroutine(Forever(new int[1]), finalized.Add);
				ICoroutineID paused = manager.StartCoroutine(Forever(new int[1]), finalized.Add);
				manager.PauseCoroutine(paused);
				manager.Tick();
				manager.StopAllCoroutines();
				// StopAllCoroutines defers its finalizers to the next tick, which also reaches the
				// paused coroutine.
				Assert.Empty(finalized);

				manager.Tick();
				Assert.Equal(2, finalized.Count);
				Assert.Equal(0, manager.RunningCount);
				Assert.Equal(0, manager.PausedCount);

				manager.StartCoroutine(Forever(new int[1]), finalized.Add);
				manager.Tick();
				manager.StopAndRemoveAllCoroutines();
				// StopAndRemoveAllCoroutines finalizes at once, without waiting for a tick.
				Assert.Equal(3, finalized.Count);
				Assert.Equal(0, manager.RunningCount);

				running = manager.StartCoroutine(Forever(new int[1]), finalized.Add);
				manager.Tick();
				queued = manager.StartCoroutine(Forever(new int[1]), finalized.Add);
			}
			Assert.Equal(5, finalized.Count);
			// Dispose finalizes both the ticked coroutine and the one started afterwards but never
			// ticked, in start order.
			Assert.Equal(new[] { running, queued }, finalized.GetRange(3, 2));
		}

		[Fact]
		public void StepRunsOneExtraStepOfThatCoroutineOnly() {
			var stepped = new int[1];
			var other = new int[1];
			using (var manager = new Manager("step")) {
				ICoroutineID id = manager.StartCoroutine(Forever(stepped));
				manager.StartCoroutine(Forever(other));
				manager.Tick();
				// Step runs the coroutine immediately, outside any tick, and leaves the other
				// coroutine at 1.
				manager.Step(id);
				Assert.Equal(2, stepped[0]);
				Assert.Equal(1, other[0]);
			}
		}

		[Fact]
		public void ParallelCoroutinesRunAsOneThatEndsWithTheLast() {
			var log = new List<string>();
			using (var manager = new Manager("parallel")) {
				ICoroutineID id = manager.StartParallelCoroutines(Steps(log, "a", 1), Steps(log, "b", 3));
				manager.Tick();
				Assert.Equal(new[] { "a0", "b0" }, log.ToArray());
				// The pair counts as one coroutine. b logs b1 and b2 on ticks 2 and 3, and the
				// pair ends only after b does.
				Assert.Equal(1, manager.RunningCount);

				manager.Tick();
				manager.Tick();
				Assert.Equal(new[] { "a0", "b0", "b1", "b2" }, log.ToArray());
				Assert.True(manager.IsRunning(id));

				for (int i = 0; i < 5 && manager.IsRunning(id); i++) {
					manager.Tick();
				}
				Assert.False(manager.IsRunning(id));
			}
			Assert.False(Utility.WaitForCoroutines().MoveNext());
		}

		[Fact]
		public void NamesAreUniqueAmongLiveManagersAndFreeAgainAfterDispose() {
			var first = new Manager("shared name");
			// A second live manager with the same name throws; after Dispose the name can be used
			// again.
			Assert.Throws<ArgumentException>(() => new Manager("shared name"));
			first.Dispose();
			new Manager("shared name").Dispose();
		}

		[Fact]
		public void IdFromAnotherManagerThrowsNamingBothAndNullIdIsIgnored() {
			using (var owner = new Manager("owner"))
			using (var other = new Manager("other")) {
				ICoroutineID id = owner.StartCoroutine(Forever(new int[1]));
				var calls = new Action<ICoroutineID>[] {
					x => other.PauseCoroutine(x), x => other.ResumeCoroutine(x), x => other.StopCoroutine(x),
					x => other.Step(x), x => other.IsRunning(x), x => other.IsPaused(x),
				};
				foreach (var call in calls) {
					// Each of these calls, given owner's id on the other manager, throws with both
					// names in the message, while a null id passes without throwing.
					var exception = Assert.Throws<CoroutineException>(() => call(id));
					Assert.Contains("'owner' was passed to 'other'", exception.Message);
					call(null);
				}
				Assert.False(other.IsRunning(null));
			}
		}
	}
}
