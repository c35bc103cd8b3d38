using UnityEngine;

namespace TalvoVia
{
    // =======================================================================================
    // UI
    //
    // =======================================================================================
	public class UI : MonoBehaviour 
	{
		public virtual void Init(params object[] parms)
        {
        }

        // 파괴되기 전에 UI 정리를 한다.
        // 여러 Coroutine를 호출한 UI의 경우 강제로 파괴되면서
        // 이벤트를 처리하지 못하는 경우가 있다.
        public virtual void UnInit()
        {
        }
    }
}
