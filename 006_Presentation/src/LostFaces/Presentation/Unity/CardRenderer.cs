using UnityEngine;

namespace LostFaces.Presentation.Unity
{
	/// <summary>
	/// 단일 카드의 RenderTexture 렌더링을 담당한다.
	///
	/// 흐름:
	///  1. Setup()으로 카메라/쿼드/RT를 연결한다.
	///  2. RequestRender()가 호출되면 dirty 플래그를 세운다.
	///  3. Tick()은 dirty이거나 강제 렌더 시간 안일 때만 Render()를 실행한다.
	/// </summary>
	public sealed class CardRenderer
	{
		// 카드 단독 렌더용 카메라. TargetTexture를 RenderTexture에 연결해 전용 출력을 만든다.
		private Camera _renderCamera;
		// RenderTexture를 표시하는 쿼드 MeshRenderer. material.mainTexture로 RT를 연결한다.
		private MeshRenderer _quadRenderer;
		private bool _renderDirty;

		// 이 시각까지는 dirty 여부와 무관하게 매 Tick마다 렌더한다.
		private float _forceRenderUntil;

		/// <summary>
		/// 사용 중인 RenderTexture.
		/// </summary>
		public RenderTexture RenderTexture { get; private set; }

		public void Setup(Camera renderCamera, RenderTexture renderTexture, MeshRenderer quadRenderer)
		{
			_renderCamera = renderCamera;
			RenderTexture = renderTexture;
			_quadRenderer = quadRenderer;

			if (_renderCamera != null)
			{
				_renderCamera.targetTexture = RenderTexture;

				// 수동으로만 Render()하므로 카메라의 자동 렌더는 끈다.
				_renderCamera.enabled = false;
			}

			if (_quadRenderer != null && _quadRenderer.material != null)
			{
				_quadRenderer.material.mainTexture = RenderTexture;
			}

			// The first active Tick after setup draws the card once.
			_renderDirty = true;
			_forceRenderUntil = 0f;
		}

		public void Reset()
		{
			_renderDirty = false;
			_forceRenderUntil = 0f;
		}

		public void RequestRender(float duration = 0f)
		{
			_renderDirty = true;
			if (duration > 0f)
			{
				// Extends the window but never shortens it. With unscaledTime 10 and duration 0.5,
				// the window reaches at least 10.5 even if a shorter request comes later. Unscaled
				// time keeps the window running while timeScale is 0.
				float until = Time.unscaledTime + duration;
				if (until > _forceRenderUntil)
				{
					_forceRenderUntil = until;
				}
			}
		}

		public void ForceRender()
		{
			if (_renderCamera == null || RenderTexture == null)
			{
				return;
			}
			_renderCamera.Render();
			_renderDirty = false;
		}

		/// <summary>
		/// 매 프레임 호출한다.
		/// 비활성 상태거나 카메라/RT/쿼드가 없으면 즉시 종료한다.
		/// </summary>
		public void Tick(bool isActiveAndEnabled)
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			if (_renderCamera == null || RenderTexture == null || _quadRenderer == null)
			{
				return;
			}

			// A hidden quad shows nothing, so the render is skipped but the dirty flag stays set.
			if (!_quadRenderer.gameObject.activeInHierarchy)
			{
				return;
			}

			// Inside the window the card renders every Tick even when it is not dirty, so animated
			// content keeps updating.
			bool forceSlowPath = Time.unscaledTime < _forceRenderUntil;
			if (!_renderDirty && !forceSlowPath)
			{
				return;
			}

			// The flag is cleared before rendering, so a request made during the render is not
			// lost.
			_renderDirty = false;
			_renderCamera.Render();
		}
	}
}
