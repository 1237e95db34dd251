using UnityEngine;

namespace LostFaces.Presentation.Unity
{
	/// <summary>
	/// 카드 렌더링 루트들을 모아두는 공용 부모.
	/// 부착된 순서대로 Z축으로 한 칸씩 떨어뜨려 서로 겹치지 않게 배치한다.
	/// </summary>
	public class CardRendersRoot : MonoBehaviour
	{
		/// <summary>
		/// renderingRoot를 이 루트의 자식으로 붙이고 localPosition.z = -slot 위치에 둔다.
		/// </summary>
		public void Attach(Transform renderingRoot)
		{
			renderingRoot.SetParent(transform);
			// Each attached root sits one unit further along negative Z. Slots count up and are
			// never reused, so the third attach lands at z = -2.
			renderingRoot.localPosition = new Vector3(0f, 0f, -_nextSlot);
			_nextSlot++;
		}

		private int _nextSlot;
	}
}
