/*
 * Exception raised for unknown coroutine yield values and mismatched manager IDs.
 */
using System;

namespace Coroutines {
	public class CoroutineException : Exception {
		internal CoroutineException(string message)
			: base(message) {
		}
	}
}
