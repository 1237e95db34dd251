using Cysharp.Threading.Tasks;

/// <summary>
/// Asks which save to keep when a profile's local and cloud saves differ.
/// </summary>
public interface ISaveConflictResolver
{
    UniTask<bool> PreferCloudAsync(string profile);
}
