using System;

namespace Coroutines {
	/// <summary>
	/// Subclasses put managed cleanup in CleanUpManagedResources and native cleanup in
	/// CleanUpNativeResources; only the latter runs from the finalizer.
	/// </summary>
	public abstract class Disposable : IDisposable {

		// Use C# destructor syntax for finalization code.
		// This destructor will run only if the Dispose method does not get called.
		// It gives your base class the opportunity to finalize.
		// Do not provide destructors in types derived from this class.
		~Disposable() {
			// Do not re-create Dispose functionality here unless this class manages unmanaged types directly.
			CleanUpNativeResources();
		}

		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose() {
			// Not guarded against a second call; Manager and SequentialManager clear fields they
			// then set to null, so disposing twice throws.
			CleanUpManagedResources();
			CleanUpNativeResources();

			// Take yourself off the Finalization queue
			// to prevent finalization code for this object from executing a second time.
			GC.SuppressFinalize(this);
		}

		// Called from Dispose only.
		protected abstract void CleanUpManagedResources();

		// Called from Dispose and from the finalizer.
		protected abstract void CleanUpNativeResources();
	}
}
