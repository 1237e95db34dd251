/*
 * Instantiates the bubble prefab as a child of this transform, keeping the prefab's local
 * position, rotation and scale.
 */
using UnityEngine;

public class TutorialBubbleSpawner : MonoBehaviour
{
	[SerializeField] TutorialSpeechBubbleView bubblePrefab;

	public TutorialSpeechBubbleView Spawn() =>
		Instantiate(bubblePrefab, transform, false);
}
