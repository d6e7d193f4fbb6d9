using System;
using System.Collections;
using System.Collections.Generic;

namespace Coroutines {
	/// <summary>
	/// Runs one enumerator with nested enumerators kept on a stack; yielding an IEnumerator runs it
	/// to the end before the parent resumes.
	/// </summary>
	internal class Coroutine {
		private Stack<IEnumerator> stack;
		private IEnumerator current;
		private Finalizer finalizer;

		public Coroutine(IEnumerator enumerator, Finalizer finalizer, CoroutineID id) {
			this.finalizer = finalizer;
			ID = id;
			stack = new Stack<IEnumerator>();
			current = enumerator;
		}

		public CoroutineID ID { get; private set; }

		public bool Execute() {
			// A pending IYieldAction that says wait counts as still running, so the coroutine is
			// not stopped.
			if (ShouldRun() == false) {
				return true;
			}
			return RunCurrent();
		}

		public void Cleanup() {
			if (finalizer != null) {
				finalizer(ID);
			}
		}

		private bool ShouldRun() {
			// Before the first MoveNext, Current is commonly null, so the first step always runs.
			if (current.Current == null) {
				return true;
			}

			IYieldAction yieldAction = current.Current as IYieldAction;
			if (yieldAction != null) {
				return yieldAction.ContinueExecute();
			}

			if (current.Current is IEnumerator) {
				return true;
			}

			// Anything other than null, an IYieldAction or an IEnumerator is rejected.
			throw new CoroutineException(String.Format("Unknown return value from coroutine {0} in coroutine manager {1}. Return type was {2}", ID.ID, ID.ManagerID, current.Current.GetType().FullName));
		}

		private bool RunCurrent() {
			if (current.MoveNext()) {
				// Check for yield instructions.
				IEnumerator newEnumerator = current.Current as IEnumerator;
				if (newEnumerator != null) {
					// Remember where we were and execute a nested enumerator.
					stack.Push(current);
					current = newEnumerator;
				}

				return true;

			} else if (stack.Count > 0) {
				// We're in a nested enumerator and it's finished.  Return to our parent.
				current = stack.Pop();
				return true;

			} else {
				// We're finished and we weren't in nested enumerator, we're totally done.
				return false;
			}
		}

		public override string ToString() {
			return String.Format("{0}, Stack size {1}, Finalizer {2}", ID.ToString(), stack.Count.ToString(), finalizer != null ? "true" : "false");
		}
	}
}
