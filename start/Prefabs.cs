// The prefabs' part that placeholders can't guess: how many placeholders an array or list field gets, field by field, as
// the code that reads it needs; and the buttons that a prefab wires to its UI's click handlers.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameStart
{
	static class Prefabs
	{
		public static void Apply ()
		{
			Placeholders.Filled = WireClickHandlers;
			Placeholders.Counts["PlayerCreationUI.raceToggles"] = 3;
			Placeholders.Counts["ProductionStorage.progress"] = 4;
		}

		/// <summary>
		/// A prefab's buttons call its UI's click handlers: each public OnClick method without parameters gets a blank button
		/// named after it (OnClick_Lucia: "Lucia", OnClickGameStartButton: "GameStartButton").
		/// </summary>
		static void WireClickHandlers (Component owner)
		{
			foreach (MethodInfo m in owner.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public))
			{
				if (!m.Name.StartsWith ("OnClick") || m.GetParameters ().Length > 0 || m.DeclaringType.Assembly == typeof (UIButton).Assembly) continue;
				string name = m.Name.Substring ("OnClick".Length).TrimStart ('_');
				if (name.Length == 0) continue;
				// A field's placeholder of that name (any case) is the button; else a new one.
				Transform existing = owner.transform.Cast<Transform> ().FirstOrDefault (t => string.Equals (t.name, name, System.StringComparison.OrdinalIgnoreCase));
				var button = existing != null ? existing.GetComponent<UIButton> () : (UIButton)Placeholders.Child (owner, name, typeof (UIButton));
				MethodInfo handler = m;
				System.Type type = owner.GetType ();
				// Run on the clicked copy's UI (an instance of the prefab), found from the button that is clicked.
				EventDelegate.Add (button.onClick, new EventDelegate (() => handler.Invoke (UIButton.current.transform.parent.GetComponent (type), null)));
			}
		}
	}
}
