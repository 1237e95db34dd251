/*
 * Spins the object about its local Z axis at Speed degrees per second.
 */
using UnityEngine;

public class Pivoter : MonoBehaviour
{
    public float Speed;


    void Start()
    {
    }

    void Update()
    {
        transform.localEulerAngles += Vector3.forward * Time.deltaTime * Speed;
    }
}
