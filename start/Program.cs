// The start program's console: the player's hands and eyes. One command a line on standard input; after each the screen is
// printed: one line for each active object under the UI root that has a label, input, button or toggle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace GameStart
{
	public static class Program
	{
		public static int Main (string[] args)
		{
			GameServer.Host server = Boot.StartServer ();
			Boot.Start ();
			Engine.Run (0.5f);
			string line;
			while ((line = Console.ReadLine ()) != null)
			{
				line = line.Trim ();
				if (line.Length == 0) continue;
				if (line == "quit") break;
				string error = Command (line);
				if (error != null) Console.WriteLine ("! " + error);
				Console.WriteLine (Screen ());
				if (Application.quitRequested) break;
			}
			Console.Out.Flush ();
			server?.Stop ();
			return 0;
		}

		/// <summary> Runs one console command; returns an error text, or null. </summary>
		public static string Command (string line)
		{
			string[] parts = line.Split (new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1].Trim () : string.Empty;
			switch (parts[0])
			{
			case "show":
				return null;
			case "wait":
				if (!float.TryParse (arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return "wait SECONDS";
				Engine.Run (seconds);
				return null;
			case "click":
			{
				GameObject go = Find (arg, out string err);
				if (go == null) return err;
				UICamera.Click (go);
				Engine.Run (0.2f);
				return null;
			}
			case "type":
			{
				string[] a = arg.Split (new[] { ' ' }, 2);
				GameObject go = Find (a[0], out string err);
				if (go == null) return err;
				UIInput input = Get<UIInput> (go);
				if (input == null) return "no input at " + a[0];
				input.value = a.Length > 1 ? a[1] : string.Empty;
				input.Submit ();
				Engine.Run (0.2f);
				return null;
			}
			case "tap":
			{
				float[] p = Numbers (arg, 2);
				if (p == null) return "tap X Y";
				Input.SetPointer (new Vector3 (p[0], p[1], 0f), true);
				Engine.Step ();
				Input.SetPointer (new Vector3 (p[0], p[1], 0f), false);
				Engine.Run (0.2f);
				return null;
			}
			case "drag":
			{
				float[] p = Numbers (arg, 4);
				if (p == null) return "drag X1 Y1 X2 Y2";
				var from = new Vector3 (p[0], p[1], 0f);
				var to = new Vector3 (p[2], p[3], 0f);
				Input.SetPointer (from, true);
				Engine.Step ();
				for (int i = 1; i <= 10; i++)
				{
					Input.SetPointer (Vector3.Lerp (from, to, i / 10f), true);
					Engine.Step ();
				}
				Input.SetPointer (to, false);
				Engine.Run (0.2f);
				return null;
			}
			default:
				return "unknown command: " + parts[0];
			}
		}

		static float[] Numbers (string arg, int count)
		{
			string[] s = arg.Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (s.Length != count) return null;
			var r = new float[count];
			for (int i = 0; i < count; i++)
				if (!float.TryParse (s[i], NumberStyles.Float, CultureInfo.InvariantCulture, out r[i])) return null;
			return r;
		}

		static IEnumerable<KeyValuePair<string, GameObject>> Visible ()
		{
			foreach (UIRoot root in UIRoot.list.ToArray ())
				foreach (var pair in Walk (root.transform, string.Empty))
					yield return pair;
		}

		static IEnumerable<KeyValuePair<string, GameObject>> Walk (Transform t, string prefix)
		{
			var seen = new Dictionary<string, int> ();
			foreach (Transform child in t)
			{
				if (!child.gameObject.activeSelf) continue;
				// Siblings of one name (a list's cells) are told apart by their place: NAME, NAME#2, NAME#3 ...
				seen[child.name] = seen.TryGetValue (child.name, out int n) ? ++n : (n = 1);
				string path = prefix + child.name + (n > 1 ? "#" + n : string.Empty);
				yield return new KeyValuePair<string, GameObject> (path, child.gameObject);
				foreach (var pair in Walk (child, path + "/")) yield return pair;
			}
		}

		/// <summary> The object at a path, or at a unique trailing part of one. </summary>
		public static GameObject Find (string path, out string error)
		{
			error = null;
			var all = Visible ().ToList ();
			var exact = all.Where (p => p.Key == path).ToList ();
			if (exact.Count == 1) return exact[0].Value;
			var tail = all.Where (p => p.Key.EndsWith ("/" + path) || p.Key == path).ToList ();
			var described = tail.Where (p => Describe (p.Value) != null).ToList ();
			if (described.Count == 1) return described[0].Value;
			if (tail.Count == 1) return tail[0].Value;
			error = tail.Count == 0 ? "nothing at " + path : "more than one at " + path + ": " + string.Join (", ", tail.Select (p => p.Key));
			return null;
		}

		/// <summary> The component, without adding one to a placeholder as GetComponent does. </summary>
		static T Get<T> (GameObject go) { return go.GetComponents<T> ().FirstOrDefault (); }

		static string Describe (GameObject go)
		{
			var parts = new List<string> ();
			UILabel label = Get<UILabel> (go);
			if (label != null) parts.Add ("\"" + (label.text ?? string.Empty).Replace ("\n", "\\n") + "\"");
			UIInput input = Get<UIInput> (go);
			if (input != null) parts.Add ("input=\"" + input.value + "\"");
			UIButton button = Get<UIButton> (go);
			if (button != null) parts.Add (button.isEnabled ? "[button]" : "[button, disabled]");
			UIToggle toggle = Get<UIToggle> (go);
			if (toggle != null) parts.Add (toggle.value ? "[x]" : "[ ]");
			return parts.Count == 0 ? null : string.Join (" ", parts);
		}

		/// <summary> The screen: one line for each active object that has a label, input, button or toggle. </summary>
		public static string Screen ()
		{
			var lines = new List<string> { "--- screen (t=" + Time.time.ToString ("0.0", CultureInfo.InvariantCulture) + "s)" };
			foreach (var pair in Visible ())
			{
				if (!pair.Value.activeInHierarchy) continue;
				string d = Describe (pair.Value);
				if (d != null) lines.Add (pair.Key + ": " + d);
			}
			return string.Join ("\n", lines);
		}
	}
}
