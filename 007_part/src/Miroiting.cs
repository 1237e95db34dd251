/*
 * Rocks the local Y rotation by up to Amp degrees at rate Speed, with X and Z fixed at 10.
 */
using UnityEngine;

public class Miroiting : MonoBehaviour
{
    public float Speed;
    public float Amp;

    void Update()
    {
        transform.localEulerAngles = new Vector3(10, Amp * Mathf.Sin(Time.time * Speed), 10);
    }
}
