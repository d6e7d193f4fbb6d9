namespace Coroutines {
	/// <summary>
	/// A dummy ID created for coroutines that are inside coroutines that do not have IDs.
	/// </summary>
	internal class NullCoroutineID : CoroutineID {
		/// <summary>
		/// Counts up across all wrappers; ManagerID -1 never matches a real manager index.
		/// </summary>
		static int nextID;
		public NullCoroutineID()
			: base(nextID++, -1) {
		}

		public override string ToString() {
			return string.Format("Manager:null, ID:{0}", ID);
		}
	}
}
