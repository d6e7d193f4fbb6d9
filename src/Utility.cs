/*
 * Combines several enumerators into one that steps each of them once per iteration and ends once
 * all have finished. Each enumerator is wrapped in a Coroutine, so nested enumerators and yield
 * actions work inside it.
 */
using System.Collections;
using System.Collections.Generic;

namespace Coroutines {
	public class Utility {
		public static IEnumerator WaitForCoroutines(params IEnumerator[] coroutines) {
			var convertedCoroutines = new Coroutine[coroutines.Length];
			for (int i = 0; i < convertedCoroutines.Length; i++) {
				convertedCoroutines[i] = new Coroutine(coroutines[i], null, new NullCoroutineID());
			}

			bool hasNonNull = true;
			while (hasNonNull) {
				// Check if there are any enumerators left to process.
				hasNonNull = false;
				for (int i = 0; i < convertedCoroutines.Length; i++) {
					if (convertedCoroutines[i] != null) {
						hasNonNull = true;
						break;
					}
				}
				
				if (hasNonNull) {
					// Iterate through all coroutines.
					for (int i = 0; i < convertedCoroutines.Length; i++) {
						if (convertedCoroutines[i] != null && convertedCoroutines[i].Execute() == false) {
							// A finished slot is set to null, so later passes skip it.
							convertedCoroutines[i] = null;
						}
					}
					// Yielding null makes the outer coroutine's ShouldRun return true, so the next
					// step comes on the next tick.
					yield return null;
				}
			}
		}
	}
}
