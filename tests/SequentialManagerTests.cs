/*
 * Checks that SequentialManager runs coroutines one at a time in start order. Unlike Manager, it
 * counts queued coroutines as running as soon as they start. Each one-step coroutine takes two
 * ticks: one to log its step, and one for its enumerator to end and be finalized, after which the
 * next coroutine becomes current.
 */
using System.Collections.Generic;
using Coroutines;
using Xunit;

namespace Coroutines.Tests {
	public class SequentialManagerTests {
		[Fact]
		public void CoroutinesRunOneAfterAnother() {
			var log = new List<string>();
			var finalized = new List<ICoroutineID>();
			ICoroutineID running, queued;
			using (var manager = new SequentialManager("sequential")) {
				ICoroutineID a = manager.StartCoroutine(ManagerTests.Steps(log, "a", 1), finalized.Add);
				ICoroutineID b = manager.StartCoroutine(ManagerTests.Steps(log, "b", 1), finalized.Add);
				Assert.Same(a, manager.CurrentCoroutineId);
				Assert.Equal(2, manager.RunningCount);

				manager.Tick();
				manager.Tick();
				Assert.Equal(new[] { "a0" }, log.ToArray());
				Assert.Equal(new[] { a }, finalized);
				Assert.Same(b, manager.CurrentCoroutineId);
				Assert.Equal(1, manager.RunningCount);

				manager.Tick();
				manager.Tick();
				Assert.Equal(new[] { "a0", "b0" }, log.ToArray());
				Assert.Equal(new[] { a, b }, finalized);
				Assert.Null(manager.CurrentCoroutineId);
				Assert.Equal(0, manager.RunningCount);

				// c is ticked once and d is only queued; disposing finalizes both in that order.
				running = manager.StartCoroutine(ManagerTests.Steps(log, "c", 2), finalized.Add);
				queued = manager.StartCoroutine(ManagerTests.Steps(log, "d", 1), finalized.Add);
				manager.Tick();
			}
			Assert.Equal(4, finalized.Count);
			Assert.Equal(new[] { running, queued }, finalized.GetRange(2, 2));
		}
	}
}
