/// <summary>
/// Which side an actor must be on: any side, the enemy side or the ally side.
/// </summary>
public enum ReactiveActorFilter { Any, EnemySide, AllySide }
