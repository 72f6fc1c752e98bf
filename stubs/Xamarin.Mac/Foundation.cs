// Stand-in for Xamarin.Mac's Foundation, CoreGraphics, CoreFoundation and ObjCRuntime namespaces
// (macOS only): plain objects that keep their state, with no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	/// <summary>
	/// Objects here keep only what the loader and main loop read; BeginInvokeOnMainThread queues
	/// its action on DispatchQueue.MainQueue, which runs only when NSApplication's loop drains it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class OutletAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : Attribute
	{
		public ActionAttribute(string selector) { Selector = selector; }
		public string Selector { get; }
	}

	public class NSObject : IDisposable
	{
		public NSObject() { }
		public NSObject(IntPtr handle) { }

		public void BeginInvokeOnMainThread(Action action)
		{
			CoreFoundation.DispatchQueue.MainQueue.DispatchAsync(action);
		}

		public void Dispose() { }
	}

	public class NSString : NSObject
	{
		/// <summary>
		/// The text is dropped: the result holds no string, unlike Xamarin.Mac's.
		/// </summary>
		public static explicit operator NSString(string str) => new NSString();
	}

	public class NSUrl : NSObject
	{
		public NSUrl(string path) { Path = path; }
		public string Path { get; }
	}

	public class NSIndexSet : NSObject, IEnumerable<nuint>
	{
		readonly List<nuint> indexes;
		public NSIndexSet(IEnumerable<int> rows) { indexes = rows.Distinct().OrderBy(r => r).Select(r => (nuint)r).ToList(); }
		public nuint Count => (nuint)indexes.Count;
		public IEnumerator<nuint> GetEnumerator() => indexes.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace CoreGraphics
{
	public struct CGRect
	{
		public CGRect(double x, double y, double width, double height) { }
	}
}

namespace CoreFoundation
{
	// The main thread's queue: the stand-in's main loop runs what is posted here.
	public class DispatchQueue
	{
		public static readonly DispatchQueue MainQueue = new DispatchQueue();
		readonly System.Collections.Concurrent.BlockingCollection<Action> actions = new System.Collections.Concurrent.BlockingCollection<Action>();

		public void DispatchAsync(Action action) { actions.Add(action); }
		internal int Count => actions.Count;
		internal bool TryTake(out Action action, int milliseconds) => actions.TryTake(out action, milliseconds);
	}
}

namespace ObjCRuntime
{
	public static class Runtime
	{
		// Creates a managed object for a native one, through its (IntPtr) constructor, as Xamarin.Mac does.
		public static object ConstructNSObject(Type type)
		{
			return Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
		}
	}
}
