/*
 * Runs many coroutines side by side, advancing each running one by one step per Tick. Start, stop,
 * pause and resume requests are not applied at once but added to a queue, which ExecuteActions
 * applies in order before and after each stepping pass, so the running dictionary is only changed
 * outside its enumeration. Coroutines move between a running and a paused dictionary, and a stop
 * from either calls the coroutine's finalizer. Every ID carries this manager's index in a static
 * name list, which lets each public method reject IDs made by another manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Coroutines {
	public class Manager : Disposable {
		/// <summary>
		/// Shared by all Manager instances and guarded by a lock; a manager's index here is its
		/// managerID, so the first Manager gets 0 and the second 1, and disposal blanks a name
		/// without removing its slot, so indexes are not reused.
		/// </summary>
		private static List<string> managerNames = new List<string>();

		private readonly int managerID;
		private Dictionary<CoroutineID, Coroutine> coroutines = new Dictionary<CoroutineID, Coroutine>();
		private Dictionary<CoroutineID, Coroutine> pausedCoroutines = new Dictionary<CoroutineID, Coroutine>();
		/// <summary>
		/// Requests waiting for the next ExecuteActions, applied in the order they were added; the
		/// two dictionaries change only there.
		/// </summary>
		private List<QueuedAction> queuedActions = new List<QueuedAction>();
		private int nextID;

		public Manager(string name) {
			Name = name;
			nextID = 0;
			lock (managerNames) {
				if (managerNames.Contains(name)) {
					throw new ArgumentException(String.Format("The manager name {0} is already in use.", name), "name");
				}
				managerID = managerNames.Count;
				managerNames.Add(name);
			}
		}

		public int RunningCount {
			get { return coroutines.Count; }
		}

		public int PausedCount {
			get { return pausedCoroutines.Count; }
		}

		public string Name { get; private set; }


		public ICoroutineID StartCoroutine(IEnumerator coroutine) {
			return StartCoroutine(coroutine, null);
		}

		/// <summary>
		/// The coroutine is only queued, so IsRunning returns false for the returned ID until the
		/// next Tick or StopAndRemoveAllCoroutines applies the queue. IDs count up from 0 within
		/// each manager.
		/// </summary>
		public ICoroutineID StartCoroutine(IEnumerator coroutine, Finalizer finalizer) {
			// Create an ID for the coroutine.
			int id = nextID++;
			var coroutineID = new CoroutineID(id, managerID);

			// Add the coroutine to the queue.
			queuedActions.Add(new QueuedAction(Action.Start, new Coroutine(coroutine, finalizer, coroutineID)));

			return coroutineID;
		}


		/// <summary>
		/// The enumerators are merged into one coroutine with a single ID, so pausing or stopping
		/// it affects all of them together.
		/// </summary>
		public ICoroutineID StartParallelCoroutines(params IEnumerator[] coroutines) {
			return StartCoroutine(Utility.WaitForCoroutines(coroutines));
		}


		/// <summary>
		/// A null ID or one of another ICoroutineID type is ignored; an ID from another manager
		/// throws. The pause takes effect at the next queue pass, after any start queued before it.
		/// </summary>
		public void PauseCoroutine(ICoroutineID id) {
			var coroutineID = id as CoroutineID;
			if (coroutineID != null) {
				if (coroutineID.ManagerID != managerID) {
					ThrowForInvalidID(coroutineID);
				}
				// Queue the action.
				queuedActions.Add(new QueuedAction(Action.Pause, coroutineID));
			}
		}


		public void ResumeCoroutine(ICoroutineID id) {
			var coroutineID = id as CoroutineID;
			if (coroutineID != null) {
				if (coroutineID.ManagerID != managerID) {
					ThrowForInvalidID(coroutineID);
				}
				// Queue the action.
				queuedActions.Add(new QueuedAction(Action.Resume, coroutineID));
			}
		}


		public void StopCoroutine(ICoroutineID id) {
			var coroutineID = id as CoroutineID;
			if (coroutineID != null) {
				if (coroutineID.ManagerID != managerID) {
					ThrowForInvalidID(coroutineID);
				}
				// Queue the action.
				queuedActions.Add(new QueuedAction(Action.Stop, coroutineID));
			}
		}


		/// <summary>
		/// Only coroutines already in a dictionary get a stop here; one whose start is still queued
		/// is not in either dictionary.
		/// </summary>
		public void StopAllCoroutines() {
			// Queue Stop() on all running coroutines.
			foreach (var kv in coroutines) {
				queuedActions.Add(new QueuedAction(Action.Stop, kv.Key));
			}

			foreach (var kv in pausedCoroutines) {
				queuedActions.Add(new QueuedAction(Action.Stop, kv.Key));
			}
		}


		/// <summary>
		/// Actions queued before this call run first, in order, followed by the stops just added.
		/// </summary>
		public void StopAndRemoveAllCoroutines() {
			StopAllCoroutines();

			ExecuteActions();
		}


		/// <summary>
		/// The first pass applies requests made since the last Tick, so a newly started coroutine
		/// steps in this same Tick; the second pass applies stops for finished coroutines and any
		/// requests coroutines made while stepping, so their finalizers run before Tick returns.
		/// </summary>
		public void Tick() {
			// Process actions.
			ExecuteActions();

			// Execute each coroutine.
			foreach (var coroutine in coroutines) {
				bool result = coroutine.Value.Execute();
				if (!result) {
					queuedActions.Add(new QueuedAction(Action.Stop, coroutine.Key));
				}
			}

			// Process actions.
			ExecuteActions();
		}


		/// <summary>
		/// Only a running coroutine is stepped; if it finishes, it stays in the running dictionary
		/// until the next queue pass applies the queued stop.
		/// </summary>
		public void Step(ICoroutineID coroutineID) {
			var id = coroutineID as CoroutineID;
			if (id != null) {
				if (id.ManagerID != managerID) {
					ThrowForInvalidID(id);
				}
				if (coroutines.ContainsKey(id)) {
					bool result = coroutines[id].Execute();
					if (!result) {
						queuedActions.Add(new QueuedAction(Action.Stop, id));
					}
				}
			}
		}


		public bool IsRunning(ICoroutineID coroutineID) {
			var id = coroutineID as CoroutineID;
			if (id != null) {
				if (id.ManagerID != managerID) {
					ThrowForInvalidID(id);
				}
				return coroutines.ContainsKey(id);
			}
			return false;
		}


		public bool IsPaused(ICoroutineID coroutineID) {
			var id = coroutineID as CoroutineID;
			if (id != null) {
				if (id.ManagerID != managerID) {
					ThrowForInvalidID(id);
				}
				return pausedCoroutines.ContainsKey(id);
			}
			return false;
		}

		private void ExecuteActions() {
			// Execute all queued actions.
			for (int i = 0; i < queuedActions.Count; i++) {
				QueuedAction action = queuedActions[i];
				switch (action.Action) {
				case Action.Start:
					StartAction(action.Coroutine);
					break;

				case Action.Stop:
					StopAction(action.ID);
					break;

				case Action.Pause:
					PauseAction(action.ID);
					break;

				case Action.Resume:
					ResumeAction(action.ID);
					break;

				default:
					throw new Exception(String.Format("Invalid enum value '{0}' for enum type {1}.", action.Action, action.Action.GetType()));
				}
			}
			queuedActions.Clear();
		}

		private void StartAction(Coroutine coroutine) {
			coroutines.Add(coroutine.ID, coroutine);
		}

		/// <summary>
		/// A stop for an ID in neither dictionary, such as a repeated stop, does nothing and runs
		/// no finalizer.
		/// </summary>
		private void StopAction(CoroutineID coroutineID) {
			Coroutine coroutine;
			if (coroutines.TryGetValue(coroutineID, out coroutine)) {
				coroutine.Cleanup();
				coroutines.Remove(coroutineID);
			} else if (pausedCoroutines.TryGetValue(coroutineID, out coroutine)) {
				coroutine.Cleanup();
				pausedCoroutines.Remove(coroutineID);
			}
		}

		/// <summary>
		/// Pausing an ID that is already paused or not running does nothing; ResumeAction likewise
		/// ignores IDs that are not paused.
		/// </summary>
		private void PauseAction(CoroutineID coroutineID) {
			Coroutine coroutine;
			if (coroutines.TryGetValue(coroutineID, out coroutine)) {
				pausedCoroutines.Add(coroutineID, coroutine);
				coroutines.Remove(coroutineID);
			}
		}

		private void ResumeAction(CoroutineID coroutineID) {
			Coroutine coroutine;
			if (pausedCoroutines.TryGetValue(coroutineID, out coroutine)) {
				coroutines.Add(coroutineID, coroutine);
				pausedCoroutines.Remove(coroutineID);
			}
		}

		private void ThrowForInvalidID(CoroutineID id) {
			string managerName;
			string idFromManagerName;
			lock (managerNames) {
				managerName = managerNames[managerID];
				idFromManagerName = managerNames[id.ManagerID];
			}
			throw new CoroutineException(String.Format("A coroutine ID belonging to '{0}' was passed to '{1}'.", idFromManagerName, managerName));
		}


		/// <summary>
		/// Start entries carry the new coroutine and copy its ID; every other action carries only
		/// the ID and leaves Coroutine null.
		/// </summary>
		private struct QueuedAction {
			public Action Action;
			public Coroutine Coroutine;
			public CoroutineID ID;

			public QueuedAction(Action action, Coroutine coroutine) {
				Action = action;
				Coroutine = coroutine;
				ID = coroutine.ID;
			}

			public QueuedAction(Action action, CoroutineID id) {
				Action = action;
				ID = id;
				Coroutine = null;
			}

			public override string ToString() {
				return string.Format("{0}:{1}", Action.ToString(), ID.ToString());
			}
		}

		private enum Action {
			Start,
			Stop,
			Pause,
			Resume,
		}

		protected override void CleanUpManagedResources() {
			// Queued starts are added first, so every coroutine is finalized, as if stopped.
			ExecuteActions();
			StopAndRemoveAllCoroutines();
			coroutines.Clear();
			pausedCoroutines.Clear();
			queuedActions.Clear();
			// The fields are nulled once all finalizers have run.
			coroutines = null;
			pausedCoroutines = null;
			queuedActions = null;
			lock (managerNames) {
				// The slot is blanked rather than removed, so the name can be used again while
				// later managers still get new indexes.
				managerNames[managerID] = string.Empty;
			}
		}

		protected override void CleanUpNativeResources() {
			return;
		}
	}
}
