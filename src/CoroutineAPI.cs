namespace Coroutines {
	/// <summary>
	/// An interface to access the ID stored in coroutines started by managers.
	/// </summary>
	public interface ICoroutineID {
	}

	/// <summary>
	/// An interface for creating custom yield instructions.
	/// </summary>
	public interface IYieldAction {
		/// <summary>
		/// This method is run every tick while the coroutine waits on it. Once it returns true the coroutine continues.
		/// </summary>
		/// <returns>True to continue executing the coroutine, false to keep waiting.</returns>
		bool ContinueExecute();
	}

	/// <summary>
	/// A function to run when a coroutine ends.
	/// </summary>
	public delegate void Finalizer(ICoroutineID id);

}
