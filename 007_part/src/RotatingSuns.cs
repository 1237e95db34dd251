/*
 * Spins three RectTransforms about the z axis at separate speeds in degrees per second, scaled by
 * Time.deltaTime so the frame rate doesn't change the speed.
 */
using UnityEngine;

public class RotatingSuns : MonoBehaviour
{
    public RectTransform SmallSun;
    public RectTransform BigSun;
    public RectTransform AlternateSun;
    
    public float SmallSpeed;
    public float AlternateSpeed;
    public float BigSpeed;

    void Update()
    {
        SmallSun.eulerAngles += new Vector3(0, 0, SmallSpeed * Time.deltaTime);
        AlternateSun.eulerAngles += new Vector3(0, 0, AlternateSpeed * Time.deltaTime);
        BigSun.eulerAngles += new Vector3(0, 0, BigSpeed * Time.deltaTime);
    }
}
