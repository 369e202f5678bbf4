/*
 * Typed wrapper over System.WeakReference that returns the target as T, or null once it has been
 * collected. The static helpers and the true/false operators accept a null wrapper, so if
 * (reference) tests whether the target is alive. Equality compares targets by reference. The
 * implicit conversions let T and the wrapper be assigned to each other, and each conversion from T
 * makes a new wrapper.
 */
using JetBrains.Annotations;

namespace Mimenia.SDK {
	public class WeakReference<T> : System.WeakReference where T : class {
		public WeakReference(T _value) : base(_value) {
		}

		[CanBeNull]
		public T Get() {
			return Target as T;
		}

		public bool Exists() {
			return Get() != null;
		}

		[CanBeNull]
		public static T Get(WeakReference<T> _ref) {
			if(_ref == null)
				return null;
			
			return _ref.Get();
		}
		
		public static bool Exists(WeakReference<T> _ref) {
			return Get(_ref) != null;
		}



		public void Set(T _value) {
			Target = _value;
		}

		public static implicit operator T(WeakReference<T> _ref) {
			return _ref.Get();
		}

		public static implicit operator WeakReference<T>(T _value) {
			return new WeakReference<T>(_value);
		}
		
		public override bool Equals(object obj) {
			return this == obj;
		}
		
		public static bool operator ==(WeakReference<T> f1, object f2) {
			if (ReferenceEquals(f1, f2)) {
				return true;
			}

			// The cast picks the wrapper-to-wrapper overload, so a wrapper on the right is
			// compared by its target and any other object is unequal.
			if (f2 is WeakReference<T>) {
				return f1 == (WeakReference<T>) f2;
			}

			return false;
		}

		public static bool operator !=(WeakReference<T> f1, object f2) {
			return !(f1 == f2);
		}

		public static bool operator ==(object f1, WeakReference<T> f2) {
			return f2 == f1;
		}

		public static bool operator !=(object f1, WeakReference<T> f2) {
			return f2 != f1;
		}

		public static bool operator ==(WeakReference<T> f1, WeakReference<T> f2) {
			if (ReferenceEquals(f1, f2)) {
				return true;
			}

			// Two wrappers whose targets have both been collected compare equal, because both
			// sides are null.
			return Get(f1) == Get(f2);
		}

		public static bool operator !=(WeakReference<T> f1, WeakReference<T> f2) {
			return !(f1 == f2);
		}

		public static bool operator true(WeakReference<T> _ref) {
			return Exists(_ref);
		}

		public static bool operator false(WeakReference<T> _ref) {
			return !Exists(_ref);
		}

		public override int GetHashCode() {
			// The hash follows the target and becomes -1 once the target is gone.
			T obj = Get();
			return obj != null ? obj.GetHashCode() : -1;
		}
	}
}
