/*
 * Shows or hides a sensor's background by setting its alpha to 1 or 0, leaving the RGB unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class SensorController : MonoBehaviour
{
    public Transform sensor;
    public Image sensorBG;
    
    public void SetColor(bool isShow)
    {
        Color c = sensorBG.color;
        c.a = isShow? 1f : 0f;
        sensorBG.color = c;
    }
}
