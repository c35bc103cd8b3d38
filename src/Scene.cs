using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// A game mode's element on the GameMain object: GameMain adds it when the mode starts and calls Init.
	/// </summary>
	public class Scene : MonoBehaviour
	{
		public virtual void Init()
		{
		}
	}
}
