/*
 * Turns the object in fixed jumps: once more than duration seconds have passed since the last
 * jump, perRotation is added to the stored angle and applied as the local Euler angles.
 */
using UnityEngine;


public class UITweenFixedRotation : MonoBehaviour
{
    public float duration;                          //每次旋转间隔（时长）
    private float elapsed = 0.0f;                   //当前进度
    public Vector3 perRotation = Vector3.zero;      //每次旋转幅度
    /// <summary>
    /// Starts at zero, not at the transform's own rotation, so the first jump overwrites any
    /// rotation set in the scene.
    /// </summary>
    private Vector3 nowRotation = Vector3.zero;     //当前角度

    void Update()
    {
        elapsed += Time.deltaTime;
        if (elapsed > duration)
        {
            nowRotation += perRotation;
            transform.localEulerAngles = nowRotation;
            // Resetting to 0 drops any time beyond duration, so the jumps drift later with frame
            // length.
            elapsed = 0.0f;
        }
    }

}
