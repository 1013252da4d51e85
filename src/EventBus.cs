/*
 * Routes the game's events to the mod's listeners. On stores a delegate under the event value,
 * boxed as an object key, together with a handle and a priority. Each Emit builds a copy of that
 * event's listeners sorted by descending priority and calls them in turn, casting each one to the
 * delegate type of its own overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PMod {
	enum VOID_EVENT { GAME_HUD_START, GAME_PHYSICS_TICK }

	enum GAME_INPUT_EVENT { GAME_SET_STICK_STATE }

	/// <summary>
	/// Listeners of one event run highest priority first. A handle holds one listener per event, so
	/// listening again under the same handle replaces it.
	/// </summary>
	class EventBus : SingletonMonoBehaviour<EventBus> {
		private Dictionary<object, List<(string handle, int priority, Delegate action)>> listeners =
			new Dictionary<object, List<(string handle, int priority, Delegate action)>>();

		public void On(VOID_EVENT e, string handle, int priority, Action action) {
			Listen(e, handle, priority, action);
		}

		public void On<T>(GAME_INPUT_EVENT e, string handle, int priority, Action<T> action) {
			Listen(e, handle, priority, action);
		}

		public void Emit(VOID_EVENT e) {
			// The copy is made before any call, so a listener added during an Emit first runs on
			// the next Emit.
			foreach (var action in ListenersOf(e)) {
				((Action)action)();
			}
		}

		/// <summary>
		/// T must match the T given to On&lt;T&gt; for this event, or the cast throws
		/// InvalidCastException.
		/// </summary>
		public void Emit<T>(GAME_INPUT_EVENT e, T value) {
			foreach (var action in ListenersOf(e)) {
				((Action<T>)action)(value);
			}
		}

		private void Listen(object e, string handle, int priority, Delegate action) {
			if (!listeners.ContainsKey(e)) {
				listeners[e] = new List<(string handle, int priority, Delegate action)>();
			}
			// Re-listening moves the handle to the end of the list, so among equal priorities it
			// then runs last, since OrderByDescending keeps the insertion order of ties.
			listeners[e].RemoveAll(l => l.handle == handle);
			listeners[e].Add((handle, priority, action));
		}

		private Delegate[] ListenersOf(object e) {
			return listeners.ContainsKey(e)
				? listeners[e].OrderByDescending(l => l.priority).Select(l => l.action).ToArray()
				: new Delegate[0];
		}
	}
}
