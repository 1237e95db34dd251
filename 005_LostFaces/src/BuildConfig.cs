using UnityEngine;

/// <summary>
/// Build flags; a debug build logs command batches and offers cheats.
/// </summary>
[CreateAssetMenu(menuName = "Build Config")]
public class BuildConfig : ScriptableObject
{
    [SerializeField] public bool IsDebug;
}
