using System;
using System.Diagnostics;
using System.Reflection;

namespace Valvovio
{
	/// <summary>
	/// Hands out the one instance of T that its allocator TAllocator makes; the allocator is made
	/// on the first use of <see cref="Instance"/>.
	/// </summary>
	/// <typeparam name="T">Object type which will be singleton.</typeparam>
	/// <typeparam name="TAllocator">Allocator that creates the instance.</typeparam>
	[Serializable]
	[DebuggerNonUserCode]
	public class Singleton<T, TAllocator> : IDisposable
		where T : class
		where TAllocator : Allocator<T>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly Lazy<TAllocator> _allocator = new Lazy<TAllocator>(() => (TAllocator)Activator.CreateInstance(typeof(TAllocator), true));

		/// <summary>
		/// Returns the Singleton of T
		/// </summary>
		public static T Instance
		{
			get { return _allocator.Value.Instance; }
		}

		/// <summary>
		/// Releases the resources of this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the resources of this instance; derived types override it to release theirs.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// Base type for objects that hand out an instance of T; Dispose is abstract so each allocator
	/// decides what releasing means.
	/// </summary>
	[Serializable]
	[System.Diagnostics.DebuggerNonUserCode]
	public abstract class Allocator<T> : IDisposable where T:class
	{
		public abstract T Instance { get; }
		public abstract void Dispose();
	}

	/// <summary>
	/// Singleton whose instance is created by <see cref="Valvovio.StaticAllocator&lt;T>"/>.
	/// </summary>
	/// <typeparam name="T">Object type which will be singleton.</typeparam>
	[Serializable]
	public class StaticSingleton<T> : Singleton<T, StaticAllocator<T>> where T : class
	{
	}

	/// <summary>
	/// Returns a singleton when initialized. See <see cref="Valvovio.StaticSingleton&lt;T>"/> for details.
	/// </summary>
	/// <typeparam name="T">Object type which will be singleton.</typeparam>
	[Serializable]
	[System.Diagnostics.DebuggerNonUserCode]
	public class StaticAllocator<T> : Allocator<T> where T : class
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly T _instance;

		[System.Diagnostics.DebuggerHidden()]
		static StaticAllocator()
		{
			// Only a non-public parameterless constructor is accepted, so T cannot also be built
			// with new from outside; a type with only a public one throws here.
			ConstructorInfo info = typeof(T).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[0], new ParameterModifier[0]);
			if (info == null)
				throw new Exception("The object that you want to singleton doesnt have a private/protected constructor so the property cannot be enforced.");
			// Runs once per closed T in the static constructor, so a failure surfaces as
			// TypeInitializationException on every later use of this T.
			try
			{
				_instance = info.Invoke(new object[0]) as T;
			}
			catch (Exception ex)
			{
				throw new Exception("The StaticSingleton couldnt be constructed, check if the type T has a default constructor", ex);
			}
		}

		/// <summary>
		/// Private, so only this type can create allocators.
		/// </summary>
		private StaticAllocator()
		{

		}

		/// <summary>
		/// Returns the Singleton of T
		/// </summary>
		public override T Instance
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get { return StaticAllocator<T>._instance; }
		}


		/// <summary>
		/// Nothing is released; the instance lives for the life of the application domain.
		/// </summary>
		public override void Dispose()
		{
		}
	}
}
