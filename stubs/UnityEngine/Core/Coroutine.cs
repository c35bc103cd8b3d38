// Stand-in for the engine's coroutines and yield instructions, run by the frame loop on game time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext () { return keepWaiting; }
		public void Reset () { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float mTime;
		float mUntil = -1f;
		public WaitForSecondsRealtime (float time) { mTime = time; }
		// The wait starts when first asked and again after it ended, so one instance can be yielded again and again.
		public override bool keepWaiting
		{
			get
			{
				if (mUntil < 0f) mUntil = Time.realtimeSinceStartup + mTime;
				bool wait = Time.realtimeSinceStartup < mUntil;
				if (!wait) mUntil = -1f;
				return wait;
			}
		}
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, FixedUpdate, EndOfFrame }
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> mStack = new Stack<IEnumerator> ();
		readonly IEnumerator mRoot;
		internal bool done;
		Wait mWaitKind = Wait.Frame;
		float mUntil = -1f;
		Func<bool> mBlocker;

		internal Coroutine (MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			mRoot = routine;
			methodName = MethodNameOf (routine);
			mStack.Push (routine);
		}
		static string MethodNameOf (IEnumerator routine)
		{
			string n = routine.GetType ().Name; // compiler names: <Method>d__N
			int a = n.IndexOf ('<'), b = n.IndexOf ('>');
			return a >= 0 && b > a ? n.Substring (a + 1, b - a - 1) : n;
		}
		internal bool Holds (IEnumerator routine) { return mRoot == routine || mStack.Contains (routine); }

		internal bool Ready (Wait kind)
		{
			if (kind != mWaitKind) return false;
			if (mUntil >= 0f && Time.time < mUntil) return false;
			if (mBlocker != null && mBlocker ()) return false;
			return true;
		}

		internal void Step ()
		{
			mUntil = -1f; mBlocker = null; mWaitKind = Wait.Frame;
			while (!done && mStack.Count > 0)
			{
				IEnumerator top = mStack.Peek ();
				bool more;
				try { more = top.MoveNext (); }
				catch (Exception e) { Debug.LogException (e); done = true; return; }
				if (done) return;
				if (!more) { mStack.Pop (); continue; }
				object y = top.Current;
				switch (y)
				{
					case null: return;
					case WaitForSeconds w: mUntil = Time.time + w.seconds; return;
					case WaitForEndOfFrame _: mWaitKind = Wait.EndOfFrame; return;
					case WaitForFixedUpdate _: mWaitKind = Wait.FixedUpdate; return;
					case Coroutine c: mBlocker = () => !c.done; return;
					case AsyncOperation op: mBlocker = () => !op.isDone; return;
					case IEnumerator nested: mStack.Push (nested); continue;
					default: return;
				}
			}
			done = true;
		}
	}
}
