using System;

namespace Coroutines {
	/// <summary>
	/// The default coroutine ID which should not be inherited from.
	/// </summary>
	internal class CoroutineID : ICoroutineID, IEquatable<CoroutineID> {
		public CoroutineID(int id, int managerID) {
			ID = id;
			ManagerID = managerID;
		}

		public int ID { get; private set; }
		public int ManagerID { get; private set; }

		/// <summary>
		/// Used as a dictionary key with no GetHashCode override, so lookups depend on the key
		/// being the same instance. Throws if other is null.
		/// </summary>
		public bool Equals(CoroutineID other) {
			return ID == other.ID && ManagerID == other.ManagerID;
		}

		public override string ToString() {
			return string.Format("{{Manager:{0}, ID:{1}}}", ManagerID, ID);
		}
	}
}
