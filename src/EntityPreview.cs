/*
 * Renders one prefab instance into a render texture for UI previews. Init gets a temporary texture
 * on first use and replaces any previous instance. It parents the new instance under entityParent,
 * points the RtsCamera at it, and applies the config's tilt, distance, limits and input switches.
 * It can also fit distance and look height to the instance's BoxCollider. The background prefab
 * loads asynchronously and is reused while its name matches; LateUpdate spins the parent when
 * auto-rotate is on, and OnDestroy releases the texture.
 */
using UnityEngine;

namespace TalvoVia
{
  /// <summary>
  /// 3D 미리보기 카메라 설정 클래스
  /// </summary>
  public class EntityPreviewConfig
  {
    /// <summary>
    /// 위치
    /// </summary>
    public Vector3 position;

    /// <summary>
    /// 회전
    /// </summary>
    public float rotation = 180f;

    /// <summary>
    /// 거리
    /// </summary>
    public float distance = 20f;

    /// <summary>
    /// 배경 프리팹 이름
    /// </summary>
    public string backgroundPrefabName;

    /// <summary>
    /// 부드러운 이동/줌 여부
    /// </summary>
    public bool smoothing;

    /// <summary>
    /// 기본 각도
    /// </summary>
    public float tilt;

    /// <summary>
    /// 바라보는 위치
    /// </summary>
    public float lookAtHeight;

    /// <summary>
    /// 최소 각도
    /// </summary>
    public float? minTilt;

    /// <summary>
    /// 최대 각도
    /// </summary>
    public float? maxTilt;

    /// <summary>
    /// 최소 거리
    /// </summary>
    public float? minDistance;

    /// <summary>
    /// 최대 거리
    /// </summary>
    public float? maxDistance;

    /// <summary>
    /// 렌더 텍스쳐 크기
    /// </summary>
    public int renderTextureSize = 512;

    /// <summary>
    /// 팬 사용 여부
    /// </summary>
    public bool allowPan;

    /// <summary>
    /// 틸트 사용 여부
    /// </summary>
    public bool allowTilt;

    /// <summary>
    /// 회전 사용 여부
    /// </summary>
    public bool allowRotate;

    /// <summary>
    /// 줌 사용 여부
    /// </summary>
    public bool allowZoom;

    /// <summary>
    /// 캐릭터 자동 회전 여부
    /// </summary>
    public bool autoRotateEntity;

    /// <summary>
    /// 콜라이더 크기 기준으로 거리 보정
    /// </summary>
    public bool relativeColliderBounds;

    /// <summary>
    /// 배치 시 콜라이더 바닥면에 맞춤
    /// </summary>
    public bool alignBottom;
  }

  /// <summary>
  /// 3D 캐릭터/건물/월드오브젝트 미리보기
  /// </summary>
  public class EntityPreview : MonoBehaviour
  {
    /// <summary>
    /// Its name is set to the prefab name so Init can tell whether the wanted background is already
    /// loaded.
    /// </summary>
    public GameObject backgroundObj { get; set; }
    public RenderTexture renderTexture { get; set; }
    public GameObject previewEntity { get; set; }
    public bool autoRotateEntity { get; set; }

    public Camera camera;
    public RtsCamera rtsCamera;
    public RtsCameraInputController rtsCameraInput;
    public Transform entityParent;

    /// <summary>
    /// 미리보기 유닛/건물 초기화
    /// </summary>
    public GameObject Init(UITexture previewTexture, GameObject prefab, EntityPreviewConfig config)
    {
      if (renderTexture == null)
      {
        // Allocated once, at the size of the first Init, with a 16-bit depth buffer; later configs
        // with another size reuse it.
        renderTexture = RenderTexture.GetTemporary(config.renderTextureSize, config.renderTextureSize, 16);
      }
      camera.targetTexture = renderTexture;
      previewTexture.mainTexture = renderTexture;

      if (previewEntity != null)
      {
        // Only one preview instance exists at a time.
        DestroyImmediate(previewEntity);
      }

      previewEntity = Instantiate(prefab);

      Animator animator = previewEntity.GetComponentInChildren<Animator>(true);
      if (animator != null)
      {
        animator.enabled = true;
      }

      if (config.renderTextureSize < 512)
      {
        Renderer renderer = previewEntity.GetComponentInChildren<Renderer>();
        if (renderer)
        {
          // Only below 512, and only on the first renderer found. renderer.material gives that
          // renderer its own material copy.
          renderer.material.shader = Shader.Find("Unlit/Texture");
        }
      }

      Transform previewEntityTransform = previewEntity.transform;
      previewEntityTransform.SetParent(entityParent, false);
      previewEntityTransform.localPosition = Vector3.zero;
      NGUITools.SetLayer(previewEntity, 11);
      transform.localPosition = config.position;
      rtsCamera.Follow(previewEntity, true);

      if (config.relativeColliderBounds || config.alignBottom)
      {
        BoxCollider boxCollider = previewEntity.GetComponent<BoxCollider>();
        if (boxCollider)
        {
          if (config.relativeColliderBounds)
          {
            // Example: bounds center y 2, size y 4 and size x 6. Width exceeds height, so y
            // becomes 2 × 1.5 = 3 and size becomes 6. Distance becomes 6 × 7 + 20 = 62, and
            // lookAtHeight gains 3.
            float y = boxCollider.bounds.center.y;
            float size = boxCollider.bounds.size.y;
            if (boxCollider.bounds.size.x > boxCollider.bounds.size.y)
            {
              y = y * (boxCollider.bounds.size.x / boxCollider.bounds.size.y);
              size = boxCollider.bounds.size.x;
            }
            // These write back into config, so passing the same config object again adds the
            // offsets again.
            config.distance = size * 7f + config.distance;
            config.lookAtHeight = y + config.lookAtHeight;
          }

          if (config.alignBottom)
          {
            // Center y plus 40% of the half-height; center 2 with extents 2 adds 2.8. This stacks
            // with the offset above when both flags are set.
            float yy = boxCollider.bounds.center.y + boxCollider.bounds.extents.y * 0.4f;
            config.lookAtHeight = yy + config.lookAtHeight;
          }
        }
      }

      rtsCamera.GetTerrainHeight = (x, z) => { return -5f; };
      rtsCamera.Smoothing = config.smoothing;
      rtsCamera.Rotation = config.rotation;
      rtsCamera.Tilt = config.tilt;
      rtsCamera.Distance = config.distance;

      // Limits only widen. A null min or max falls back to tilt or distance; for example, a camera
      // MinTilt of 30 with tilt 20 and no minTilt becomes 20.
      rtsCamera.MinTilt = Mathf.Min(rtsCamera.MinTilt, config.minTilt.HasValue ? config.minTilt.Value : config.tilt);
      rtsCamera.MaxTilt = Mathf.Max(rtsCamera.MaxTilt, config.maxTilt.HasValue ? config.maxTilt.Value : config.tilt);
      rtsCamera.MinDistance = Mathf.Min(rtsCamera.MinDistance, config.minDistance.HasValue ? config.minDistance.Value : config.distance);
      rtsCamera.MaxDistance = Mathf.Max(rtsCamera.MaxDistance, config.maxDistance.HasValue ? config.maxDistance.Value : config.distance);
      rtsCamera.LookAtHeightOffset = config.lookAtHeight;

      rtsCameraInput.AllowPan = config.allowPan;
      rtsCameraInput.AllowTilt = config.allowTilt;
      rtsCameraInput.AllowRotate = config.allowRotate;
      rtsCameraInput.AllowZoom = config.allowZoom;

      autoRotateEntity = config.autoRotateEntity;
      if (autoRotateEntity)
      {
        // Starts the parent at 225 degrees of yaw. Without auto-rotate the parent keeps its
        // current rotation.
        entityParent.localRotation = Quaternion.Euler(0, 225, 0);
      }

      // The background reloads only when none exists or its name differs. An empty name keeps
      // whatever background is present.
      if (backgroundObj == null || backgroundObj.name != config.backgroundPrefabName)
      {
        if (!string.IsNullOrEmpty(config.backgroundPrefabName))
        {
          if (backgroundObj)
          {
            // The old background is destroyed before the load starts, so none shows until the
            // callback runs.
            DestroyImmediate(backgroundObj);
          }

          StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("prefab", config.backgroundPrefabName,
          /*on load*/ delegate(GameObject bgPrefab)
          {
            backgroundObj = Instantiate(bgPrefab);
            backgroundObj.transform.SetParent(rtsCamera.transform, false);
            backgroundObj.name = config.backgroundPrefabName;
            backgroundObj.SetActive(true);
          }));
        }
      }

      return previewEntity;
    }

    void OnDestroy()
    {
      if (renderTexture)
      {
        // Returns the texture obtained from GetTemporary.
        RenderTexture.ReleaseTemporary(renderTexture);
      }
    }

    void LateUpdate()
    {
      if (previewEntity && autoRotateEntity)
      {
        // The rate is per frame: 1.5 degrees per frame is 90 degrees per second at 60 fps.
        entityParent.Rotate(Vector3.up, 1.5f);
      }
    }
  }
}
